using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Logging;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Handler for an incoming request to the Service Provider from an Identity Provider
/// resolving a previously issued artifact request into an artifact response, like an 
/// SSO request.
/// </summary>
public class SamlArtifactResolutionValidator : ISamlArtifactResolveValidator
{
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly SamlSpOptions options;
    private readonly ILogger<ISamlArtifactResolveValidator> logger;
    
    /// <summary>
    /// All dependencies are required. Null throws at construction, not on first use.
    /// </summary>
    public SamlArtifactResolutionValidator(
        ISamlSignatureValidationService signatureValidationService,
        ISamlTimeComparer timeComparer,
        SamlSpOptions options,
        ILogger<ISamlArtifactResolveValidator> logger)
    {
        this.signatureValidationService = signatureValidationService ?? 
                                          throw new ArgumentNullException(nameof(signatureValidationService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Validates an artifact.
    /// </summary>
    /// <param name="artifactResolution"> Saml Artifact resolution response from the idp, used when looking</param>
    /// <param name="identityProvider"> Identity provider configuration information </param>
    /// <param name="artifactRequestId"> Id of the associated request, used when the response specifies an inresponseto,
    /// of which there is not normally, in which case there is no need from the validator to verify the id.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public async Task<SamlValidationResult> Validate(string artifactResolution, IdentityProvider identityProvider, Saml2Id artifactRequestId)
    {
        if (artifactResolution is null)
        {
            throw new ArgumentNullException(nameof(artifactResolution));
        }

        if (identityProvider is null)
        {
            throw new ArgumentNullException(nameof(identityProvider));
        }

        // The validators wrap each other as a decorator chain. Construction order, from the
        // outside in, is signature, issuer, issue instant, response id, then SOAP parsing.
        logger.LogDebug("Starting SAML Artifact response validation");

        // Whether an unsigned artifact response is accepted depends on
        // RequireSignedArtifactResponses. The time check applies TimeComparisonTolerance and
        // MessageTrustLength from options.
        var validator = new SamlArtifactMessageSignatureValidator(signatureValidationService, options.RequireSignedArtifactResponses,
                            new IdentityProviderValidator(identityProvider,
                            new IssueInstantValidator(timeComparer, options.TimeComparisonTolerance, options.MessageTrustLength,
                            new SamlArtifactResponseValidator(artifactRequestId,
                            new SamlSoapValidator(artifactResolution)))));

        var result = await RunValidator(validator);

        // The raw message is logged only when enabled, because it can contain user claims. A
        // failure before parsing leaves ValidatedMessage null, so nothing is logged.
        if(options.LogSamlMessages && result.ValidatedMessage != null)
        {
            logger.LogDebug("Received SAML response:\n" + result.ValidatedMessage.RawSamlMessage);
        }

        if (result.IsError)
        {
            var log = new ValidatedSamlMessageLog(result.ValidatedMessage);
            // ErrorDescription rather than Error is logged; a result with only Error set logs an
            // empty first line.
            logger.LogError($"{result.ErrorDescription}\n{log}");

            if (!string.IsNullOrWhiteSpace(result.DebugDetails))
            {
                logger.LogDebug(result.DebugDetails);
            }
        }
        else
        {
            logger.LogTrace("SAML Artifact Response validation successful");
        }

        return result;
    }

    /// <summary>
    /// A virtual hook so subclasses can replace how the chain runs, for example in tests.
    /// </summary>
    protected virtual Task<SamlValidationResult> RunValidator(IValidator validator) => validator.Validate();
}
