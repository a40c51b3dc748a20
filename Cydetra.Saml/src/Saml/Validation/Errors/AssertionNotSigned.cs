/*
 * Error for an assertion that carries no signature while WantAssertionsSigned is on. It needs only
 * the validator type and the entity ID.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionNotSigned : AssertionValidatorError
    {
        private const string errorType = "AssertionNotSigned";
        public AssertionNotSigned(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage())
        { }
        private static string GetErrorMessage()
            => "SAMLResponse Assertion is not signed, but WantAssertionsSigned is set to true";
    }
}
