/*
 * Error for an IssueInstant that could not be parsed. It keeps the raw string rather than a date
 * and appends it to the message.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class IssueInstantInvalid : IssueInstantError
    {
        public IssueInstantInvalid(Type validator, string serviceProviderEntityId, string issueInstant) : 
            base(validator, serviceProviderEntityId, error, GetErrorMessage(issueInstant))
        {
        }
        public const string error = "InvalidIssueInstant";
        private static string GetErrorMessage(string issueInstant) => "Failed to Parse IssueInstance  value of " + issueInstant;
    }
}
