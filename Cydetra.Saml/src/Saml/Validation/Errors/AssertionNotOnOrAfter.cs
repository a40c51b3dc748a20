/*
 * Error for an assertion used at or after its NotOnOrAfter time. The parameter is the boundary
 * instant, and the message reports it unchanged.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionNotOnOrAfter : AssertionValidatorError
    {
        private const string errorType = "AssertionNotOnOrAfter";
        public AssertionNotOnOrAfter(Type validator, string serviceProviderEntityId, DateTimeOffset notOnOrAfter)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(notOnOrAfter)) { }
        private static string GetErrorMessage(DateTimeOffset notAfter) => $"Assertion should not be used on or after {notAfter}";
    }
}
