/*
 * Verifies the XML signature of an artifact resolve request or an artifact response after the base
 * chain succeeds. Validate takes the raw XML kept on the message and looks for a top-level
 * XML-DSig Signature element. IsSignatureRequired decides whether a signature is needed, with
 * per-service-provider settings overriding the constructor default. Signed messages are checked
 * through ISamlSignatureValidationService against the identity provider's signing certificates, or
 * the service provider's when the former are absent. Other message kinds throw ValidatorException
 * instead of returning an Invalid result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators;

internal class SamlArtifactMessageSignatureValidator : ValidatorDecorator
{
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly bool requireSignature;

    public SamlArtifactMessageSignatureValidator(
        ISamlSignatureValidationService signatureValidationService,
        bool requireSignature,
        IValidator validator) : base(validator)
    {
        if (validator == null)
        {
            throw new ArgumentNullException(nameof(validator));
        }

        this.signatureValidationService = signatureValidationService
            ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.requireSignature = requireSignature;
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var validatedMessage = validation.ValidatedMessage;

        string samlMessageXml;
        string errorTitle;
        switch (validatedMessage.Message)
        {
            case SamlArtifactResponse artifactResponse:
                samlMessageXml = artifactResponse.ArtifactResponseXml;
                errorTitle = "Invalid Saml Artifact Response";
                break;

            case SamlArtifactResolutionRequest artifactRequest:
                samlMessageXml = artifactRequest.ArtifactRequestXml;
                errorTitle = "Invalid SAML ArtifactResolve Request";
                break;

            default:
                throw new ValidatorException("Invalid Artifact message");
        }

        if (samlMessageXml == null)
        {
            throw new ValidatorException("Missing Artifact message xml");
        }

        var xml = samlMessageXml.CreateFromString().DocumentElement;

        // The two-argument indexer returns only a direct child of the document element with that
        // local name and namespace, so a signature nested deeper, such as inside an inner
        // assertion, is not found here.
        var signature = xml?[
            "Signature",
            "http://www.w3.org/2000/09/xmldsig#"];

        var signatureRequired = IsSignatureRequired(validatedMessage);

        // Unsigned and not required, so the earlier result is returned as is and no key lookup
        // takes place.
        if (signature == null && !signatureRequired)
        {
            return validation;
        }

        if (signature == null & signatureRequired)
        {
            return Invalid(validatedMessage, errorTitle, "SAML message not signed and signature is set to required");
        }

        // The ?? falls back only when the identity provider or its certificate list is null. An
        // identity provider with an empty list is not replaced, and it then fails the check below.
        var keys = validatedMessage.IdentityProvider?.SigningCertificates ??
                   validatedMessage.ServiceProvider?.SigningCertificates;

        if (keys == null || !keys.Any())
        {
            return Invalid(validatedMessage, errorTitle, "SAML message signed using unknown key");
        }

        var validationResult = await signatureValidationService.ValidateXmlSignature(xml, keys);

        return validationResult.IsValid
            ? new SamlValidationResult(validatedMessage)
            : Invalid(validatedMessage, validationResult.Error, validationResult.ErrorMessage);
    }

    /// <summary>
    /// Starts from requireSignature and lets the service provider's nullable setting for the
    /// matching message kind replace it when that setting has a value. For example,
    /// requireSignature true with RequireSignedArtifactResponses false means an artifact response
    /// need not be signed. A missing service provider keeps the default.
    /// </summary>
    internal bool IsSignatureRequired(ValidatedSamlMessage validatedMessage)
    {
        var signatureRequired = requireSignature;

        switch (validatedMessage.Message)
        {
            case SamlArtifactResolutionRequest _
                when validatedMessage.ServiceProvider?.RequireSignedArtifactResolveRequests.HasValue == true:
                signatureRequired = validatedMessage.ServiceProvider.RequireSignedArtifactResolveRequests.Value;
                break;

            case SamlArtifactResponse _
                when validatedMessage.ServiceProvider?.RequireSignedArtifactResponses.HasValue == true:
                signatureRequired = validatedMessage.ServiceProvider.RequireSignedArtifactResponses.Value;
                break;
        }

        return signatureRequired;
    }
}
