/*
 * Error for an assertion subject used before its NotBefore time. It differs from
 * AssertionNotBefore only in its error code and the wording of its message.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionSubjectNotBefore : AssertionValidatorError
    {
        private const string errorType = "AssertionSubjectNotBefore";
        public AssertionSubjectNotBefore(Type validator, string serviceProviderEntityId, DateTimeOffset notBefore)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(notBefore))
        { }
        private static string GetErrorMessage(DateTimeOffset notBefore)
            => $"SAMLResponse Subject should not be used before {notBefore}";
    }
}
