namespace Cydetra.Saml.Exceptions;

/// <summary>
/// Encrypted XML could not be decrypted.
/// </summary>
public class SamlDecryptionException : Exception
{
    public SamlDecryptionException(string message) : base(message)
    {
    }

    public SamlDecryptionException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
