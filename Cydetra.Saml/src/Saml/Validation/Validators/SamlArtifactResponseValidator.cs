/*
 * Checks an artifact response, read from the raw SOAP text, against the ID of the artifact resolve
 * request it should answer. After the base chain succeeds, it parses the message through the
 * overridable CreateArtifactResponse. It then requires artifact binding, the ArtifactResponse
 * type, a success status when one is present, and a non-blank inner SAML message, ID and issuer.
 * Finally, InResponseTo must equal expectedArtifactRequestId. A passing message has its Message
 * replaced by the parsed response.
 */
using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Models;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class SamlArtifactResponseValidator : ValidatorDecorator
{
    /// <summary>
    /// Fixed per instance, so each validator accepts answers to exactly one outgoing request ID.
    /// </summary>
    private readonly Saml2Id expectedArtifactRequestId;

    public SamlArtifactResponseValidator(Saml2Id artifactRequestId, IValidator validator)
        : base(validator)
    {
        expectedArtifactRequestId = artifactRequestId
               ?? throw new ArgumentNullException(nameof(artifactRequestId));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var validatedXmlMessage = validation.ValidatedMessage;
        SamlArtifactResponse artifactResponse;
        try
        {
            artifactResponse = CreateArtifactResponse(validatedXmlMessage.RawSamlMessage);
        }
        catch (Exception ex)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Request", ex.Message);
        }

        if (validatedXmlMessage.BindingType != SamlBindingType.Artifact)
        {
            return Invalid(validatedXmlMessage, "Invalid Saml Artifact Response", "Invalid Binding Type");
        }

        if (artifactResponse.Type != SamlMessageType.ArtifactResponse)
        {
            return Invalid(validatedXmlMessage, "Invalid Saml Artifact Response", "Invalid request type");
        }

        // A missing Status is allowed; only a status that is present with a code other than
        // Success fails.
        if (artifactResponse.Status != null && artifactResponse.Status.Code != SamlStatusCodes.Success)
        {
            return Invalid(validatedXmlMessage, "Invalid Saml Artifact Response", $"SAML Status code not success {artifactResponse.Status}");
        }

        if (string.IsNullOrWhiteSpace(artifactResponse.SamlMessageXml))
        {
            return Invalid(validatedXmlMessage, "Invalid Saml Artifact Response", "ArtifactResponse is missing inner SAML message");
        }

        if (string.IsNullOrWhiteSpace(artifactResponse.Id?.Value))
        {
            return Invalid(validatedXmlMessage, "Invalid Saml Artifact Response", "SAMLRequest is missing ID");
        }

        if (string.IsNullOrWhiteSpace(artifactResponse.Issuer?.Id))
        {
            return Invalid(validatedXmlMessage, "Invalid Saml Artifact Response", "SAMLRequest is missing issuer");
        }
        
        // The IDs are compared by their string Value. A response without InResponseTo yields null
        // here and fails unless the expected value is also null. For example, expecting "a1" and
        // receiving "a2" or nothing is rejected.
        if (artifactResponse.InResponseTo?.Value != expectedArtifactRequestId.Value)
        {
            return Invalid(validatedXmlMessage, "Invalid Saml Artifact Response", "Unexpected SAML Artifact Response",
                $"Received message InResponseTo: '{artifactResponse.InResponseTo?.Value}'. Expected: '{expectedArtifactRequestId.Value}'");
        }

        validatedXmlMessage.Message = artifactResponse;

        return new SamlValidationResult(validatedXmlMessage);
    }

    protected virtual SamlArtifactResponse CreateArtifactResponse(string xml)
    {
        return new(xml);
    }
}
