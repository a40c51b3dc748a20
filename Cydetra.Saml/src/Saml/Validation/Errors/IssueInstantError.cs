/*
 * Abstract base for errors about a message's IssueInstant value: missing, unparsable, too far in
 * the future or too old.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public abstract class IssueInstantError : SamlMessageValidationError
    {
        public IssueInstantError(Type validator, string serviceProviderEntityId, string error, string errorDescription) : 
            base(validator, serviceProviderEntityId, error, errorDescription)
        {
        }
    }
}
