/*
 * Error for an IssueInstant older than the message trust length allows. The message reports the
 * issue instant, the current time, the trust length and the tolerance, with the tolerance labelled
 * in seconds.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class IssueInstantPast : IssueInstantError
    {
        public IssueInstantPast(Type validator, string serviceProviderEntityId, DateTimeOffset currentTime, int timeComparisonTolerance, TimeSpan messageTrustLength, DateTimeOffset issueInstant) : 
            base(validator, serviceProviderEntityId, error, GetErrorMessage(issueInstant, currentTime, messageTrustLength, timeComparisonTolerance))
        {
        }

        const string error = "IssueInstantPast";
        /// <summary>
        /// The constructor's order (current time, tolerance, trust length, issue instant) is
        /// rearranged here. A TimeSpan prints in the form 00:05:00 for five minutes.
        /// </summary>
        static string GetErrorMessage(DateTimeOffset issueInstance, DateTimeOffset currentTime, TimeSpan messageTrustLength, int timeComparisonTolerance)
            => $"Issue Instance too old too trust, comparing IssueInstance of {issueInstance} to current time of {currentTime.ToString()} with Message Trust Length of {messageTrustLength.ToString()} and Time Comparison Tolerance of {timeComparisonTolerance} seconds ";
    }
}
