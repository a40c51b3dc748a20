/*
 * Carries either decrypted assertion text or an error message from a decryption attempt.
 */
namespace Cydetra.Saml.Validation;
internal class DecryptionResult
{
    public static DecryptionResult Success(string assertion)
    {
        return new DecryptionResult
        {
            DecryptedData = assertion
        };
    }

    public static DecryptionResult Error(string error)
    {
        return new DecryptionResult
        {
            ErrorMessage = error
        };
    }

    public string DecryptedData { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// Success depends only on ErrorMessage being null. DecryptedData is not consulted.
    /// </summary>
    public bool IsSuccess => ErrorMessage == null;
}
