/*
 * Validates an incoming SAML logout request at the service provider by building a chain of nested
 * validators around the raw request inputs and running that chain once. SamlRequestValidator is
 * innermost and receives the parameters, binding, URLs, issuer and optional subject, and each
 * outer validator wraps the one inside it. The single result from the outermost SignatureValidator
 * is logged and returned to the caller rather than thrown, so callers must inspect IsError.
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

public class SamlSingleLogoutSpRequestValidator : ISamlSingleLogoutSpRequestValidator
{
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly SamlSpOptions samlOptions;
    private readonly ILogger<ISamlSingleLogoutSpRequestValidator> logger;
    private readonly ISamlNameIdService nameIdService;
    private readonly ISamlEndpointService endpointService;
    private readonly ISamlMessageDestinationValidator messageDestinationValidator;

    public SamlSingleLogoutSpRequestValidator(
        ISamlTimeComparer timeComparer,
        ISamlSignatureValidationService signatureValidationService,
        ISamlNameIdService nameIdService, 
        ISamlEndpointService endpointService, 
        ISamlMessageDestinationValidator messageDestinationValidator,
        SamlSpOptions samlOptions, 
        ILogger<ISamlSingleLogoutSpRequestValidator> logger)
    {
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signatureValidationService =
            signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.nameIdService = nameIdService ?? throw new ArgumentNullException(nameof(nameIdService));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        this.messageDestinationValidator = messageDestinationValidator ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Whitespace-only strings count as missing and raise ArgumentNullException rather than
    /// ArgumentException. rootUrl, issuerUri and subject are not checked here and go straight into
    /// the chain; subject defaults to null.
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
        logger.LogDebug("Starting SAML IdP-Initiated SLO request validation");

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

        if (identityProvider == null)
        {
            throw new ArgumentNullException(nameof(identityProvider));
        }

        // If each decorator defers to its inner validator first, as
        // AssertionAuthStatementValidator does, the checks run outward in this order: request
        // inputs, core parameters, logout request with the time tolerance and authenticated-user
        // option, destination, issue instant with tolerance and trust length, identity provider,
        // NameID, and last the signature under the RequireSignedLogoutRequests flag. Reordering
        // the nesting changes which check sees the message first.
        var signatureValidationResult = await new SignatureValidator(
            this.samlOptions.RequireSignedLogoutRequests,
            this.signatureValidationService,
            new SamlSpNameIdValidator(
                this.nameIdService,
                this.samlOptions,
                new IdentityProviderValidator(
                    identityProvider,
                    this.endpointService,
                    new IssueInstantValidator(
                        this.timeComparer,
                        this.samlOptions.TimeComparisonTolerance,
                        this.samlOptions.MessageTrustLength,
                        new SamlSpDestinationValidator(
                            this.messageDestinationValidator,
                            new SamlLogoutRequestValidator(
                                this.timeComparer,
                                this.samlOptions.TimeComparisonTolerance,
                                this.samlOptions.RequireAuthenticatedUserForLogoutRequests,
                                new CoreParameterValidator(
                                    new SamlRequestValidator(
                                        parameters,
                                        bindingType,
                                        rawUrl,
                                        rootUrl,
                                        issuerUri,
                                        subject)
                                    )))))))
                        .Validate();

        // The null test on ValidatedMessage guards the dereference. When LogSamlMessages is on,
        // the decoded message is logged whether validation passed or failed.
        if (this.samlOptions.LogSamlMessages && signatureValidationResult.ValidatedMessage != null)
        {
            logger.LogDebug("Received SAML request:\n" + signatureValidationResult.ValidatedMessage.DecodedRawSamlMessage);
        }

        // Failures are logged at error level along with a ValidatedSamlMessageLog summary of the
        // message. DebugDetails go only to the debug level, and only when they are present.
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
            logger.LogTrace("SAML IdP-Initiated SLO request validation successful");
        }

        // The same result object is returned on success and on failure; an invalid request never
        // raises an exception here.
        return signatureValidationResult;
    }
}
