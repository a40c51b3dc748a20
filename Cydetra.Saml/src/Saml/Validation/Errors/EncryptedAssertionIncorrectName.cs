/*
 * Error for an encrypted assertion element whose local name is not EncryptedAssertion. The
 * received name is placed in the message between fixed text that names the expected one.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class EncryptedAssertionIncorrectName : EncryptedAssertionsError
    {
        private const string errorType = "EncryptedAssertionsIncorrectName";
        public EncryptedAssertionIncorrectName(Type validator, string serviceProviderEntityId, string invalidName)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(invalidName)) { }
        private static string GetErrorMessage(string invalidName) => "Encrypted assertion element has incorrect name of " + invalidName + ", expecting EncryptedAssertion";
    }
}
