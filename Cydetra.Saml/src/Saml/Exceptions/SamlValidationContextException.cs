namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A received message could not be decoded or parsed into a validation context.
/// </summary>
public class SamlValidationContextException : Exception
{
    public SamlValidationContextException()
    {
    }

    public SamlValidationContextException(string title, string description) : base(title + ": " + description)
    {
    }

    public SamlValidationContextException(string title, string description, Exception innerException) : base(title + ": " + description, innerException)
    {
    }
}
