using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Validators;

/// <summary>
/// Parses an AuthnRequest and checks its type, ID and issuer.
/// </summary>
internal class SamlAuthnRequestValidator : ValidatorDecorator
{
    public SamlAuthnRequestValidator(IValidator validator) : base(validator)
    {
    }

    /// <summary>
    /// The wrapped validator runs first, and only a message that passed it is parsed.
    /// </summary>
    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var message = validation.ValidatedMessage;
        SamlRequest request;
        try
        {
            // Any exception from parsing becomes an invalid result that carries the exception's
            // message, so nothing is thrown to the caller.
            request = new SamlRequest(message.DecodedRawSamlMessage);
        }
        catch (Exception ex)
        {
            return Invalid(message, "Invalid SAML Request", ex.Message);
        }

        if (request.Type != "AuthnRequest")
        {
            return Invalid(message, "Invalid SAML Request", "Invalid request type");
        }

        if (string.IsNullOrWhiteSpace(request.Id?.Value))
        {
            return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing ID");
        }

        if (string.IsNullOrWhiteSpace(request.Issuer?.Id))
        {
            return Invalid(message, "Invalid SAML Request", "SAMLRequest is missing issuer");
        }

        // The parsed request replaces the message only after every check has passed.
        message.Message = request;
        return new SamlValidationResult(message);
    }
}
