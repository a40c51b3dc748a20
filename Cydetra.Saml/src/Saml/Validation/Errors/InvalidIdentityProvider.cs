/*
 * Identity provider error for a response from an unexpected identity provider. It names both the
 * received and the expected entity IDs, and its error code is a public constant that callers can
 * compare against.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class InvalidIdentityProvider : IdentityProviderValidationError
    {
        public const string errorType = "InvalidIdentityProvider";
        public InvalidIdentityProvider(Type validator, string serviceProviderEntityId, string identityProviderEntityId, string expectedIdentityProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(identityProviderEntityId, expectedIdentityProviderEntityId)) { }
        private static string GetErrorMessage(string identityProviderEntityId, string expectedIdentityProviderEntityId) => "Identity Provider " + identityProviderEntityId + " is not valid. Expected " + expectedIdentityProviderEntityId;
    }
}
