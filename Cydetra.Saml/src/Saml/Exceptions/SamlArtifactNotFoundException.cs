namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A message expected to carry an artifact carries none.
/// </summary>
public class SamlArtifactNotFoundException : Exception
{
    public SamlArtifactNotFoundException(string message) : base(message)
    {
    }
}
