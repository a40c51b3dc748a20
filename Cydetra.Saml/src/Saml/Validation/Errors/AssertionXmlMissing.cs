/*
 * Error for a response that holds no assertion XML. Both its error code and its fixed description
 * come from constants.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionXmlMissing : AssertionValidatorError
    {
        private const string errorType = "AssertionXmlMissing";
        public AssertionXmlMissing(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage()) { }
        private static string GetErrorMessage() => "SAMLResponse does not contain Assertion XML.";
    }
}
