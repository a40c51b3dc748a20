/*
 * Signature error for a response that lacks a required signature. It reports whether the message
 * and the assertion were each signed, printed as True or False.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class SamlResponseSignatureRequired : SignatureValidatorError
    {
        private const string errorType = "SignatureRequired";
        public SamlResponseSignatureRequired(Type validator, string serviceProviderEntityId, bool messagedSigned, bool assertionSigned) 
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(messagedSigned, assertionSigned))
        {
        }

        static string GetErrorMessage(bool messagedSigned, bool assertionSigned) 
            => $"SAML Response does not contain a signature. MessageSigned: {messagedSigned}, AssertionSigned: {assertionSigned}";
    }
}
