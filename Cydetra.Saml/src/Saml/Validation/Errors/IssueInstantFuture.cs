/*
 * Error for an IssueInstant that lies in the future when compared with the current time and a
 * tolerance. The tolerance is printed as the bare number passed in, with no unit.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class IssueInstantFuture : IssueInstantError
    {
        public IssueInstantFuture(Type validator, string serviceProviderEntityId, DateTimeOffset currentTime, int timeComparisonTolerance, DateTimeOffset issueInstant) : 
            base(validator, serviceProviderEntityId, error, GetErrorMessage(issueInstant, currentTime, timeComparisonTolerance))
        {
        }
        const string error = "IssueInstantFuture";
        /// <summary>
        /// Arguments are reordered from the constructor's order (current time, tolerance, issue
        /// instant) so that the issue instant comes first, matching the order of the sentence.
        /// </summary>
        static string GetErrorMessage(DateTimeOffset issueInstant, DateTimeOffset currentTime, int timeComparisonTolerance) =>
            $"IssueInstance is in the future, comparing IssueInstance of {issueInstant} to {currentTime} with " +
            $"Time Comparison Tolerance of {timeComparisonTolerance}";
    }
}
