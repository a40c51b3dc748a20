/*
 * Error for an encrypted assertion received when no encryption certificate is configured. The
 * service provider entity ID is used twice, as the recorded ID and inside the message.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class EncryptedAssertionsMissingCertificate : EncryptedAssertionsError
    {
        private const string errorType = "EncryptedAssertionsMissingCertificate";
        public EncryptedAssertionsMissingCertificate(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(serviceProviderEntityId)) { }
        private static string GetErrorMessage(string serviceProviderEntityId) => "Received encrypted assertion, but service provider " + serviceProviderEntityId + " is not configured with encryption certificate";
    }
}
