/*
 * Abstract base for signature errors on messages and assertions. It adds no members and only
 * forwards its arguments.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public abstract class SignatureValidatorError : SamlMessageValidationError
    {
        protected SignatureValidatorError(Type validator, string serviceProviderEntityId, string error,
            string errorDescription) : base(validator, serviceProviderEntityId, error, errorDescription)
        {
        }
    }
}
