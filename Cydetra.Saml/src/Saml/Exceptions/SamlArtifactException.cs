namespace Cydetra.Saml.Exceptions;

/// <summary>
/// An artifact has invalid parts.
/// </summary>
public class SamlArtifactException : Exception
{
    public SamlArtifactException(string message) : base(message)
    {
    }
}
