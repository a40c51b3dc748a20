/*
 * Error for an assertion that has no authentication statement. It takes no details, so its
 * description is one fixed sentence.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionAuthStatementMissing : AssertionAuthStatementError
    {
        private const string errorType = "AssertionAuthStatementMissing";
        public AssertionAuthStatementMissing(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage()) { }
        private static string GetErrorMessage() => "SAMLResponse does not contain Assertion Auth Statement.";
    }
}
