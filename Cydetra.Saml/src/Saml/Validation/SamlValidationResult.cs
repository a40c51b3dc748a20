namespace Cydetra.Saml.Validation;

/// <summary>
/// Contains the result of a message (SP or IdP) validation.
/// </summary>
public class SamlValidationResult
{
    /// <summary>
    /// Creates a result indicating success.
    /// </summary>
    /// <param name="message"></param>
    public SamlValidationResult(ValidatedSamlMessage message)
    {
        // IsError stays settable, so callers can still flip a result built as success.
        ValidatedMessage = message;
        IsError = false;
    }

    /// <summary>
    /// Creates a result indicating failure.
    /// </summary>
    public SamlValidationResult(ValidatedSamlMessage message, string error, string errorDescription = null, string debugDetails = null)
    {
        ValidatedMessage = message;
        IsError = true;
        Error = error;
        ErrorDescription = errorDescription;
        DebugDetails = debugDetails;
    }

    /// <summary>The validated message as understood by the CYDETRA.SAML</summary>
    public ValidatedSamlMessage ValidatedMessage { get; }
    /// <summary>whether the message was not valid</summary>
    public bool IsError { get; set; }

    /// <summary>additional detail about why the logon did not succeed</summary>
    public string Error { get; set; }

    /// <summary>
    /// This is the text logged on failure by the artifact validators.
    /// </summary>
    public string ErrorDescription { get; set; }

    /// <summary>
    /// Fixed at construction. It is logged only at debug level and is empty on success results.
    /// </summary>
    public string DebugDetails { get; }
}
