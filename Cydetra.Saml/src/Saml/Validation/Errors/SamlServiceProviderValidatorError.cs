/*
 * Abstract base for errors that compare a message with the service provider's settings. It only
 * forwards its arguments.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public abstract class SamlServiceProviderValidatorError : SamlMessageValidationError
    {
        protected SamlServiceProviderValidatorError(Type validator, string serviceProviderEntityId, string error,
            string errorDescription) : base(validator, serviceProviderEntityId, error, errorDescription)
        {
        }
    }
}
