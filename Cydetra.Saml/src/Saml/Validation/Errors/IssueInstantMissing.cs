/*
 * Error for a message without an IssueInstant. Code and description are both public constants, so
 * no message is built at construction.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class IssueInstantMissing : IssueInstantError
    {
        public const string error = "MissingIssueInstant";
        public const string errorDescription = "Missing IssueInstant value";

        public IssueInstantMissing(Type validator, string serviceProviderEntityId) : base(validator, serviceProviderEntityId, error, errorDescription)
        {
        }
    }
}
