/*
 * Error for an authentication statement whose context class does not satisfy the requested classes
 * under the given comparison. The message holds the comparison, the statement's class reference
 * and every requested class reference.
 */
using Microsoft.IdentityModel.Tokens;

namespace Cydetra.Saml.Validation.Errors
{
    public class AuthStatementContextNotMet : AssertionAuthStatementError
    {
        private const string errorType = "AuthStatementSubjectContextNotMet";
        public AuthStatementContextNotMet(Type validator, string serviceProviderEntityId, IEnumerable<Uri> requestedContextClassReferences, Uri authStatementContextClassReference, Comparison comparison)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(requestedContextClassReferences, authStatementContextClassReference, comparison))
        { }
        /// <summary>
        /// Requested URIs are joined with ", ", so two requested classes x and y appear as "x, y".
        /// An empty sequence leaves that part of the message blank.
        /// </summary>
        private static string GetErrorMessage(IEnumerable<Uri> requestedContextClassReferences, Uri authStatementContextClassReference, Comparison comparison)
            => $"Subject was not authenticated using a required authentication context, comparison {comparison.ToString()} statement context reference: {authStatementContextClassReference}, requested class references: {string.Join(", ", requestedContextClassReferences.Select(x => x.ToString()))}";
    }
}
