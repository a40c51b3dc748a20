/*
 * Signature error for an assertion whose signature check failed. The caller's error code and
 * description are joined after a fixed prefix as "code: description", while Error stays
 * AssertionSignatureInvalid.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionSignatureInvalid: SignatureValidatorError
    {
        private const string errorType = "AssertionSignatureInvalid";

        public AssertionSignatureInvalid(Type validator, string serviceProviderEntityId, string validationError, string validationErrorDescription) : base(validator, serviceProviderEntityId, errorType,
            GetErrorMessage(validationError, validationErrorDescription))
        { }

        static string GetErrorMessage(string validationError, string validationErrorDescription) 
            => "SAML Assertion signature is invalid. " + validationError + ": " + validationErrorDescription;
    }
}
