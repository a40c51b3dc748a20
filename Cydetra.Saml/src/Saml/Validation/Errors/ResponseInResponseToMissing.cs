/*
 * Error for an assertion that carries an InResponseTo value while the response message itself has
 * none. The description is one fixed sentence.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class ResponseInResponseToMissing : AssertionValidatorError
    {
        private const string errorType = "AssertionMessageInResponseToMissing";
        public ResponseInResponseToMissing(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage())
        { }
        private static string GetErrorMessage()
            => "SAMLResponse assertion contains InResponseTo value but message does not";
    }
}
