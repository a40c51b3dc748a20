/*
 * Root of all validation errors. It records which validator type reported the problem, the service
 * provider entity ID, a short error code and a readable description. ErrorDescription and Ignore
 * can be changed after construction; the other properties are fixed.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public abstract class SamlMessageValidationError
    {
        public Type Validator { get; }

        public string Error { get; }

        public string ErrorDescription { get; set; }

        public bool Ignore { get; set; }

        public string ServiceProviderEntityId { get; }

        /// <summary>
        /// SamlError
        /// </summary>
        /// <param name="errorDescription">SAML Error Description</param>
        public SamlMessageValidationError(Type validator, string serviceProviderEntityId, string error, string errorDescription)
        {
            Validator = validator;
            ServiceProviderEntityId = serviceProviderEntityId;
            Error = error;
            ErrorDescription = errorDescription;
        }
    }
}
