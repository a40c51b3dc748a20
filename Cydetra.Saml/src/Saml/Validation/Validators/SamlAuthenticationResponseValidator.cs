/*
 * Parses and checks an authentication response once the base chain succeeds. For artifact binding,
 * the decoded text is an artifact response wrapper whose inner response XML replaces
 * DecodedRawSamlMessage, so later steps work on the inner response. Other bindings parse the text
 * directly. The response needs a Success status, the Response type, an ID and an issuer before it
 * is stored as the message's Message.
 */
using System;
using System.Threading.Tasks;
using Cydetra.Saml.Models;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class SamlAuthenticationResponseValidator : ValidatorDecorator
{
    public SamlAuthenticationResponseValidator(IValidator validator)
        : base(validator)
    {
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var validatedXmlMessage = validation.ValidatedMessage;
        var response = default(SamlResponse);
        try
        {
            // The raw message text is rewritten here before the checks below run, so it stays set
            // to the inner XML even when a later check fails.
            if (validatedXmlMessage.BindingType == SamlBindingType.Artifact)
            {
                var artifactResponseWrapper = new SamlArtifactResponseWrapper(validatedXmlMessage.DecodedRawSamlMessage);
                validatedXmlMessage.DecodedRawSamlMessage = artifactResponseWrapper.ResponseXml;
                response = artifactResponseWrapper;
            }
            else
            {
                response = new SamlResponse(validatedXmlMessage.DecodedRawSamlMessage);
            }
        }
        catch (Exception ex)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", ex.Message);
        }

        // Status is tested for null first because the next check reads its Code.
        if (response.Status is null)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "SAMLResponse Response is missing status");
        }

        if (response.Status.Code != SamlStatusCodes.Success)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", $"SAMLResponse Status is not success: {response.Status}");
        }

        if (response.Type != SamlMessageType.Response)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "Invalid response type");
        }

        if (string.IsNullOrWhiteSpace(response.Id?.Value))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "SAMLResponse is missing ID");
        }

        if (string.IsNullOrWhiteSpace(response.Issuer?.Id))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "SAMLResponse is missing issuer");
        }

        validatedXmlMessage.Message = response;

        return new SamlValidationResult(validatedXmlMessage);
    }
}
