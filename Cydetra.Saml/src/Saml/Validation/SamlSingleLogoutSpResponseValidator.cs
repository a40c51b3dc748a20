/*
 * Validates a SAML logout response received by the service provider, using the same
 * nested-validator approach as the logout request validator but with a shorter chain.
 * SamlRequestValidator sits innermost with the raw inputs. Outward from it come the core
 * parameter, logout response, destination, issue instant, identity provider and signature
 * validators. The outermost result is logged and returned, so an invalid response yields an error
 * result, not an exception.
 */
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Logging;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

public class SamlSingleLogoutSpResponseValidator : ISamlSingleLogoutSpResponseValidator
{
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly SamlSpOptions samlSpOptions;
    private readonly ISamlMessageDestinationValidator messageDestinationValidator;
    private readonly ILogger<ISamlSingleLogoutSpResponseValidator> logger;

    public SamlSingleLogoutSpResponseValidator(
        ISamlTimeComparer timeComparer,
        ISamlSignatureValidationService signatureValidationService, 
        SamlSpOptions samlSpOptions,
        ISamlMessageDestinationValidator messageDestinationValidator,
        ILogger<ISamlSingleLogoutSpResponseValidator> logger)
    {
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signatureValidationService =
            signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.samlSpOptions = samlSpOptions ?? throw new ArgumentNullException(nameof(samlSpOptions));
        this.messageDestinationValidator = messageDestinationValidator ??
                                           throw new ArgumentNullException(nameof(messageDestinationValidator));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Here rootUrl and issuerUri must also be non-blank, and whitespace-only strings throw
    /// ArgumentNullException. identityProvider is not checked before it is handed to
    /// IdentityProviderValidator.
    /// </summary>
    public async Task<SamlValidationResult> Validate(
        NameValueCollection parameters, 
        string bindingType,
        string rawUrl, 
        string rootUrl, 
        string issuerUri,
        IdentityProvider identityProvider,
        ClaimsPrincipal subject = null)
    {
        logger.LogDebug("Starting SAML SP-Initiated SLO response validation");

        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        if (string.IsNullOrWhiteSpace(bindingType))
        {
            throw new ArgumentNullException(nameof(bindingType));
        }

        if (string.IsNullOrWhiteSpace(rawUrl))
        {
            throw new ArgumentNullException(nameof(rawUrl));
        }

        if (string.IsNullOrWhiteSpace(rootUrl))
        {
            throw new ArgumentNullException(nameof(rootUrl));
        }

        if (string.IsNullOrWhiteSpace(issuerUri))
        {
            throw new ArgumentNullException(nameof(issuerUri));
        }

        // Signature enforcement follows RequireSignedLogoutResponses rather than the request flag.
        // SamlRequestValidator is given null in place of the subject argument, and this chain has
        // no NameID validator.
        var signatureValidationResult = await new SignatureValidator(
                this.samlSpOptions.RequireSignedLogoutResponses,
                this.signatureValidationService,
                new IdentityProviderValidator(
                    identityProvider,
                    new IssueInstantValidator(
                        this.timeComparer,
                        this.samlSpOptions.TimeComparisonTolerance,
                        this.samlSpOptions.MessageTrustLength,
                        new SamlSpDestinationValidator(
                            this.messageDestinationValidator,
                            new SamlLogoutResponseValidator(
                                new CoreParameterValidator(
                                    new SamlRequestValidator(
                                        parameters,
                                        bindingType,
                                        rawUrl,
                                        issuerUri,
                                        null)
                                    )))))).Validate();

        // The decoded message is logged only when LogSamlMessages is enabled and the result holds
        // a validated message, so an error result without a message logs nothing here.
        if (this.samlSpOptions.LogSamlMessages && signatureValidationResult.ValidatedMessage != null)
        {
            logger.LogDebug("Received SAML response:\n" + signatureValidationResult.ValidatedMessage.DecodedRawSamlMessage);
        }

        // Errors are logged together with a ValidatedSamlMessageLog summary. Any DebugDetails are
        // written at debug level only.
        if (signatureValidationResult.IsError)
        {
            var message = new ValidatedSamlMessageLog(signatureValidationResult.ValidatedMessage);
            logger.LogError($"{signatureValidationResult.ErrorDescription}\n{message}");

            if (!String.IsNullOrWhiteSpace(signatureValidationResult.DebugDetails))
            {
                logger.LogDebug(signatureValidationResult.DebugDetails);
            }
        }
        else
        {
            logger.LogTrace("SAML SP-Initiated SLO response validation successful");
        }

        // Callers decide how to handle a failed response by checking IsError on the returned
        // result.
        return signatureValidationResult;
    }
}
