namespace Cydetra.Saml.Exceptions;

/// <summary>
/// An artifact could not be resolved.
/// </summary>
public class SamlArtifactResolveException : Exception
{
    public SamlArtifactResolveException(string message) : base(message)
    {
    }
}
