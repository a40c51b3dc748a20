namespace Cydetra.Saml.Exceptions;

/// <summary>
/// The signing certificate or key is missing or unusable.
/// </summary>
public class SigningKeyException : Exception
{
    public SigningKeyException(string message) : base(message)
    {
    }
}
