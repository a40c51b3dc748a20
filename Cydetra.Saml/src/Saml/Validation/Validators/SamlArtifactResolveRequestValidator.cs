/*
 * Parses the raw SOAP text held on the message into an artifact resolve request and checks it. The
 * request needs artifact binding, the ArtifactResolve type, and a non-blank ID, issuer and
 * artifact. Only when every check passes is the message's Message replaced with the parsed request
 * for later validators. Any parse exception becomes an Invalid result carrying the exception text.
 */
using System;
using System.Threading.Tasks;
using Cydetra.Saml.Models;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class SamlArtifactResolveRequestValidator : ValidatorDecorator
{
    public SamlArtifactResolveRequestValidator(IValidator validator)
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
        var resolutionRequest = default(SamlArtifactResolutionRequest);
        // Parsing comes before the binding check, so malformed XML is reported even when the
        // binding is also wrong.
        try
        {
            resolutionRequest = CreateArtifactResolveRequest(validatedXmlMessage.RawSamlMessage);
        }
        catch (Exception ex)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML ArtifactResolve Request", ex.Message);
        }

        if (validatedXmlMessage.BindingType != SamlBindingType.Artifact)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML ArtifactResolve Request", "Invalid Binding Type");
        }

        if (resolutionRequest.Type != SamlMessageType.ArtifactResolve)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML ArtifactResolve Request", "Invalid request type");
        }

        if (string.IsNullOrWhiteSpace(resolutionRequest.Id?.Value))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML ArtifactResolve Request", "ArtifactResolve is missing ID");
        }

        if (string.IsNullOrWhiteSpace(resolutionRequest.Issuer?.Id))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML ArtifactResolve Request", "ArtifactResolve is missing issuer");
        }

        if (string.IsNullOrWhiteSpace(resolutionRequest.Artifact))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML ArtifactResolve Request",
                "ArtifactResolve is missing artifact");
        }
        
        validatedXmlMessage.Message = resolutionRequest;

        return new SamlValidationResult(validatedXmlMessage);
    }

    /// <summary>
    /// Virtual so that a derived class can supply the parsed request in its own way. Validate reads
    /// the result's Type, ID, issuer and artifact directly.
    /// </summary>
    protected virtual SamlArtifactResolutionRequest CreateArtifactResolveRequest(string xml)
    {
        return new(xml);
    }
}
