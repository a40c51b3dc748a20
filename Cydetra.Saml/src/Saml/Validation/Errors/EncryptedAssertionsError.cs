/*
 * Abstract base for errors about encrypted assertions: their presence, element name, namespace and
 * decryption certificate.
 */
namespace Cydetra.Saml.Validation.Errors
{
    public abstract class EncryptedAssertionsError : SamlMessageValidationError
    {
        protected EncryptedAssertionsError(Type validator, string serviceProviderEntityId, string error, string errorDescription) : base(validator, serviceProviderEntityId, error, errorDescription)
        { }
    }
}
