/*
 * Error for an assertion subject used at or after its NotOnOrAfter instant. The message calls the
 * subject expired and shows that instant with current-culture formatting.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionSubjectNotOnOrAfter : AssertionValidatorError
    {
        private const string errorType = "AssertionSubjectNotOnOrAfter";
        public AssertionSubjectNotOnOrAfter(Type validator, string serviceProviderEntityId, DateTimeOffset notOnOrAfter)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(notOnOrAfter))
        { }
        private static string GetErrorMessage(DateTimeOffset notAfter)
            => $"SAMLResponse Subject has expired. NotOnOrAfter {notAfter}";
    }
}
