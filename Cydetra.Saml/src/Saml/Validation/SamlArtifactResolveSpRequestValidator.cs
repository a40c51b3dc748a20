/*
 * Validates an ArtifactResolve request that a service provider sends to an identity provider over
 * SOAP. Validate builds a nested chain of validators in which each takes the next as its last
 * constructor argument: signature, identity provider, issue instant, destination, ArtifactResolve
 * request, and the SOAP envelope built from the raw request. It runs the outermost validator and
 * logs the outcome. The options decide whether a signature is required, how much clock tolerance
 * and message lifetime are allowed, and whether raw messages are logged.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Logging;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Handler for an incoming request to an Identity Provider from a Service Provider
/// requinga  resolution of a previously issued artifact request into an artifact response using
/// soap like an SSO request.
/// </summary>
public class SamlArtifactResolveSpRequestValidator : ISamlArtifactResolveSpRequestValidator
{
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlMessageDestinationValidator messageDestinationValidator;
    private readonly SamlSpOptions options;
    private readonly ILogger<ISamlArtifactResolveSpRequestValidator> logger;

    public SamlArtifactResolveSpRequestValidator(
        ISamlSignatureValidationService signatureValidationService,
        ISamlTimeComparer timeComparer, 
        ISamlMessageDestinationValidator messageDestinationValidator,
        SamlSpOptions options,
        ILogger<ISamlArtifactResolveSpRequestValidator> logger)
    {
        // Each dependency is checked here, so a missing one fails when the validator is
        // constructed rather than when a request arrives.
        this.messageDestinationValidator = messageDestinationValidator ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<SamlValidationResult> Validate(string request, IdentityProvider identityProvider)
    {
        // An empty or whitespace request is rejected with ArgumentNullException, not only a null
        // one.
        if (string.IsNullOrWhiteSpace(request)) throw new ArgumentNullException(nameof(request));
        if (identityProvider is null) throw new ArgumentNullException(nameof(identityProvider));

        logger.LogDebug("Starting SAML ArtifactResolve Request validation");

        // The request text enters only at the innermost SOAP validator. The outer validators
        // receive it through the chain.
        var validator = new SamlArtifactMessageSignatureValidator(signatureValidationService, options.RequireSignedArtifactResolveRequests,
            new IdentityProviderValidator(identityProvider, 
                new IssueInstantValidator(timeComparer, options.TimeComparisonTolerance, options.MessageTrustLength,
                    new SamlSpDestinationValidator(messageDestinationValidator,
                        new SamlArtifactResolveRequestValidator(
                            new SamlSoapValidator(request))))));

        var result = await validator.Validate();

        // The raw message is logged only when the option is on and the chain produced a message. A
        // failure before parsing leaves ValidatedMessage null.
        if (options.LogSamlMessages && result.ValidatedMessage != null)
        {
            logger.LogDebug("Received SAML request:\n" + result.ValidatedMessage.RawSamlMessage);
        }
        
        if (result.IsError)
        {
            // The error log includes a summary of whatever message was validated, next to the
            // error description.
            var log = new ValidatedSamlMessageLog(result.ValidatedMessage);
            logger.LogError($"{result.ErrorDescription}\n{log}");

            // Debug details are logged separately, at debug level, and only when present.
            if (!string.IsNullOrWhiteSpace(result.DebugDetails))
            {
                logger.LogDebug(result.DebugDetails);
            }
        }
        else
        {
            logger.LogTrace("SAML ArtifactResolve Request validation successful");
        }

        return result;
    }
}
