/*
 * Base for identity provider errors. Its constructor is protected, so instances come from derived
 * types such as InvalidIdentityProvider.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class IdentityProviderValidationError : SamlMessageValidationError
    {
        protected IdentityProviderValidationError(Type validator, string serviceProviderEntityId, string error, string errorDescription) : base(validator, serviceProviderEntityId, error, errorDescription)
        {
        }
    }
}
