/*
 * Signature error for a message whose signature names no algorithm. It carries no details, so the
 * description is one fixed sentence.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class SignatureAlgorithmMissing : SignatureValidatorError
    {
        private const string errorType = "SignatureAlgorithmMissing";
        public SignatureAlgorithmMissing(Type validator, string serviceProviderEntityId )
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage())
        { }
        static string GetErrorMessage() 
            => "SAML message signature does not contain a signature algorithm.";
    }
}
