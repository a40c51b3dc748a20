/*
 * Error for an assertion whose InResponseTo value differs from the expected one. Only the expected
 * value is recorded, and it is appended to the end of a fixed sentence.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionInResponseToInvalid : AssertionValidatorError
    {
        private const string errorType = "AssertionInResponseToInvalid";
        public AssertionInResponseToInvalid(Type validator, string serviceProviderEntityId, string expectedInResponseToValue)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(expectedInResponseToValue))
        { }
        private static string GetErrorMessage(string expectedInResponseToValue)
            => "SAMLResponse assertion contained incorrect InResponseTo value, expected " + expectedInResponseToValue;
    }
}
