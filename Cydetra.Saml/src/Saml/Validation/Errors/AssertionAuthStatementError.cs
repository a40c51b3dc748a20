/*
 * Abstract base for errors about an assertion's authentication statements. It only forwards its
 * four values to SamlMessageValidationError.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public abstract class AssertionAuthStatementError : SamlMessageValidationError
    {
        protected AssertionAuthStatementError(Type validator, string serviceProviderEntityId, string error, string errorDescription) : base(validator, serviceProviderEntityId, error, errorDescription)
        {
        }
    }
}
