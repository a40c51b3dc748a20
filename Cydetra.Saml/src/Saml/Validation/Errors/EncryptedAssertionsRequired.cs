/*
 * Error for a response with no encrypted assertion when encryption is required. It takes only the
 * validator type and the entity ID.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class EncryptedAssertionsRequired : EncryptedAssertionsError
    {
        private const string errorType = "EncryptedAssertionMissing";
        public EncryptedAssertionsRequired(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage()) { }
        private static string GetErrorMessage() => "Encrypted Assertions Required but none present";
    }
}
