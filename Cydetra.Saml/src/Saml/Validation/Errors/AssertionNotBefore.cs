/*
 * Error for an assertion used before its NotBefore time. The time is written with the default
 * DateTimeOffset formatting of the current culture.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionNotBefore : AssertionValidatorError
    {
        private const string errorType = "AssertionNotBefore";
        public AssertionNotBefore(Type validator, string serviceProviderEntityId, DateTimeOffset notBefore)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(notBefore)) { }
        private static string GetErrorMessage(DateTimeOffset notBefore) => $"Assertion should not be used before {notBefore}";
    }
}
