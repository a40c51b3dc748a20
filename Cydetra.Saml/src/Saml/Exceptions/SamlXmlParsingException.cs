namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SAML message or metadata document is not the XML expected.
/// </summary>
public class SamlXmlParsingException : Exception
{
    public SamlXmlParsingException(string message) : base(message)
    {
    }

    public SamlXmlParsingException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
