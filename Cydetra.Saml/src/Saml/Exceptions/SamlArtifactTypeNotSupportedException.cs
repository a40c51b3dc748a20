namespace Cydetra.Saml.Exceptions;

/// <summary>
/// An artifact is not a SAML 2.0 type 0x0004 artifact.
/// </summary>
public class SamlArtifactTypeNotSupportedException : Exception
{
    public SamlArtifactTypeNotSupportedException(string message) : base(message)
    {
    }
}
