/*
 * Error for an assertion with more than one authentication statement. The received count goes into
 * the message, so a count of 3 gives "Expected 1, Received 3".
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionAuthStatementTooMany : AssertionAuthStatementError
    {
        private const string errorType = "AssertionAuthStatementTooMany";
        public AssertionAuthStatementTooMany(Type validator, string serviceProviderEntityId, int authStatementsCount)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(authStatementsCount)) { }
        private static string GetErrorMessage(int authStatementsCount)
            => $"SAMLResponse contains too many AuthnStatements. Expected 1, Received {authStatementsCount}";
    }
}
