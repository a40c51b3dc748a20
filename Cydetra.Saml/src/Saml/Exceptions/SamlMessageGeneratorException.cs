namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A SAML message could not be created.
/// </summary>
public class SamlMessageGeneratorException : Exception
{
    public SamlMessageGeneratorException(string message) : base(message)
    {
    }
}
