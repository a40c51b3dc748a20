namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A message signature is missing or invalid.
/// </summary>
public class SignatureValidationException : Exception
{
    public SignatureValidationException(string message) : base(message)
    {
    }
}
