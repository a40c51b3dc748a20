/*
 * Outcome of a signature check, built only through Success or Failure. Validity follows from
 * whether an error code is set.
 */
namespace Cydetra.Saml.Services;

public class SignatureValidationResult
{
    private SignatureValidationResult()
    {
    }

    public static SignatureValidationResult Success()
    {
        return new SignatureValidationResult();
    }

    public static SignatureValidationResult Failure(string error,
        string? errorMessage = null)
    {
        if (error == null) throw new ArgumentNullException(nameof(error));
        return new SignatureValidationResult
        {
            Error = error,
            ErrorMessage = errorMessage,
        };
    }

    /// <summary>
    /// Success leaves Error null, so IsValid is true, and any Failure with a non-empty error is
    /// false.
    /// </summary>
    public bool IsValid => string.IsNullOrEmpty( Error );

    public string Error { get; private set; }
    public string? ErrorMessage { get; private set; }
}
