/*
 * Error for an encrypted assertion when the configured certificate has no private key to decrypt
 * it. The entity ID is both stored and named in the message.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class EncryptionCertificatePrivateKey : EncryptedAssertionsError
    {
        private const string errorType = "EncryptedAssertionsCertificateMissingPrivateKey";
        public EncryptionCertificatePrivateKey(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(serviceProviderEntityId)) { }
        private static string GetErrorMessage(string serviceProviderEntityId) => "Received encrypted assertion, but service provider " + serviceProviderEntityId + " is not configured with private key to decrypt";
    }
}
