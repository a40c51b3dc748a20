/*
 * Signature error for a message-level signature that failed to verify. It has a fixed description
 * and no further details.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class SignatureInvalid : SignatureValidatorError
    {
        const string errorType = "SignatureInvalid";
        public SignatureInvalid(Type validator, string serviceProviderEntityId) :
        base(validator, serviceProviderEntityId, errorType, GetErrorMessage())
        { }

        static string GetErrorMessage() 
            => "SAML message signature is invalid.";
    }
}
