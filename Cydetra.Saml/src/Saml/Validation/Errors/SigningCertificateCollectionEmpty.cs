/*
 * Signature error for an identity provider with no signing certificates. It is reported under the
 * error code UnknownKey rather than its class name.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class SigningCertificateCollectionEmpty : SignatureValidatorError
    {
        const string errorType = "UnknownKey";
        public SigningCertificateCollectionEmpty(Type validator, string serviceProviderEntityId) : 
            base(validator, serviceProviderEntityId, errorType, GetErrorMessage())
        {
        }
        static string GetErrorMessage() => "SAML IdentityProvider has no Signing Certificates.";
    }
}
