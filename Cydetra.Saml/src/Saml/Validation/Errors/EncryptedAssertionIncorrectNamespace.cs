/*
 * Error for an encrypted assertion element outside the SAML 2.0 assertion namespace. The received
 * namespace URI is shown next to the expected URN, which is written out literally in the message.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class EncryptedAssertionIncorrectNamespace : EncryptedAssertionsError
    {
        private const string errorType = "EncryptedAssertionsIncorrectNamespace";
        public EncryptedAssertionIncorrectNamespace(Type validator, string serviceProviderEntityId, string invalidNameSpace)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(invalidNameSpace)) { }
        private static string GetErrorMessage(string invalidNameSpace) => "Encrypted assertion element has incorrect namespace of " + invalidNameSpace + ", expecting urn:oasis:names:tc:SAML:2.0:assertion";
    }
}
