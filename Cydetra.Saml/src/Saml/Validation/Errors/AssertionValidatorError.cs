/*
 * Abstract base shared by the assertion errors. It adds nothing and passes the validator, entity
 * ID, code and description upward.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public abstract class AssertionValidatorError : SamlMessageValidationError
    {
        protected AssertionValidatorError(Type validator, string serviceProviderEntityId, string error, string errorDescription) : base(validator, serviceProviderEntityId, error, errorDescription)
        {
        }
    }
}
