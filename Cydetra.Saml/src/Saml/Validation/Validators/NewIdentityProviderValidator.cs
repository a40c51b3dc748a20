/*
 * Adds an error when the message issuer's ID differs from the configured identity provider's
 * entity ID.
 */
using System.Threading.Tasks;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators;


internal class NewIdentityProviderValidator : ISamlMessageValidator
{
    public NewIdentityProviderValidator()
    {
    }

    public Task Validate(ISamlMessageValidationContext validationContext)
    {
        // This is an exact string comparison, with no normalization of case or trailing
        // characters.
        if (validationContext.SamlMessage.Issuer.Id !=
            validationContext.IdentityProvider.EntityId)
        {
            var error = new InvalidIdentityProvider(typeof(NewIdentityProviderValidator),
                validationContext.EntityId, validationContext.IdentityProvider.EntityId,
                validationContext.SamlMessage.Issuer.Id);
            validationContext.AddError(error);
        }

        return Task.CompletedTask;
    }
}
