using System.Collections.Specialized;
using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Logging;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates the messages service providers send to the identity provider, each by a chain of
/// decorator validators built fresh per call. The innermost runs first: parsing, then the service
/// provider, issue instant, destination and finally the signature.
/// </summary>
public class SamlIdpMessageValidator :
    ISamlSingleSignOnRequestValidator,
    ISamlSingleLogoutRequestValidator,
    ISamlSingleLogoutIdpResponseValidator,
    ISamlArtifactResolveIdpRequestValidator
{
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly ISamlClientStore clientStore;
    private readonly ISamlEndpointService endpointService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlNameIdService nameIdService;
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly SamlIdpOptions options;
    private readonly ILogger<SamlIdpMessageValidator> logger;

    public SamlIdpMessageValidator(
        IServiceProviderStore serviceProviderStore,
        ISamlClientStore clientStore,
        ISamlEndpointService endpointService,
        ISamlTimeComparer timeComparer,
        ISamlSignatureValidationService signatureValidationService,
        ISamlNameIdService nameIdService,
        ISamlPathConfiguration pathConfiguration,
        SamlIdpOptions options,
        ILogger<SamlIdpMessageValidator> logger)
    {
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.nameIdService = nameIdService ?? throw new ArgumentNullException(nameof(nameIdService));
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    Task<SamlValidationResult> ISamlSingleSignOnRequestValidator.Validate(NameValueCollection parameters, string bindingType, string rawUrl, ClaimsPrincipal subject)
    {
        // WantAuthenticationRequestsSigned decides whether a signature is required. The signature
        // check runs after the service provider and common checks.
        return this.Run("AuthnRequest", new SignatureValidator(this.options.WantAuthenticationRequestsSigned, this.signatureValidationService,
            this.Common("sso",
                new SamlAuthnRequestValidator(
                    new CoreParameterValidator(
                        new SamlRequestValidator(parameters, bindingType, rawUrl, this.pathConfiguration.IssuerUri, subject))))));
    }

    Task<SamlValidationResult> ISamlSingleLogoutRequestValidator.Validate(NameValueCollection parameters, string bindingType, string rawUrl, ClaimsPrincipal subject)
    {
        // Logout requests also check the NameID against the subject, after the common checks and
        // before the signature.
        return this.Run("LogoutRequest", new SignatureValidator(this.options.RequireSignedLogoutMessages, this.signatureValidationService,
            new SamlIdpNameIdValidator(this.nameIdService, this.options.NameIdClaimType,
                this.Common("slo",
                    new SamlLogoutRequestValidator(this.timeComparer, this.options.TimeComparisonTolerance, false,
                        new CoreParameterValidator(
                            new SamlRequestValidator(parameters, bindingType, rawUrl, this.pathConfiguration.IssuerUri, subject)))))));
    }

    Task<SamlValidationResult> ISamlSingleLogoutIdpResponseValidator.Validate(NameValueCollection parameters, string bindingType, string rawUrl)
    {
        // A LogoutResponse carries no subject, so none is passed to the parser.
        return this.Run("LogoutResponse", new SignatureValidator(this.options.RequireSignedLogoutMessages, this.signatureValidationService,
            this.Common("slo",
                new SamlLogoutResponseValidator(
                    new CoreParameterValidator(
                        new SamlRequestValidator(parameters, bindingType, rawUrl, this.pathConfiguration.IssuerUri))))));
    }

    Task<SamlValidationResult> ISamlArtifactResolveIdpRequestValidator.Validate(string request)
    {
        // Artifact resolve requests arrive as a SOAP body and use the artifact signature
        // validator, governed by RequireSignedArtifactResolveRequests.
        return this.Run("ArtifactResolve", new SamlArtifactMessageSignatureValidator(this.signatureValidationService, this.options.RequireSignedArtifactResolveRequests,
            this.Common("ars",
                new SamlArtifactResolveRequestValidator(
                    new SamlSoapValidator(request)))));
    }

    /// <summary>
    /// The checks every message goes through once parsed: destination, issue instant, service provider.
    /// </summary>
    private IValidator Common(string endpoint, IValidator parser)
    {
        // The expected destination is built from the root URL and the endpoint name ("sso", "slo"
        // or "ars"), so a message addressed to another endpoint fails.
        return new SamlIdpDestinationValidator(this.options.GetEndpointUrl(this.pathConfiguration.RootUrl, endpoint),
            new IssueInstantValidator(this.timeComparer, this.options.TimeComparisonTolerance, this.options.MessageTrustLength,
                new ServiceProviderValidator(this.serviceProviderStore, this.clientStore, this.endpointService, parser)));
    }

    /// <summary>
    /// Each chain carries one message's parameters, so a new chain is built per call.
    /// </summary>
    private async Task<SamlValidationResult> Run(string messageType, IValidator validator)
    {
        this.logger.LogDebug("Starting SAML {MessageType} validation", messageType);
        var result = await validator.Validate();

        // The message is logged only when LogSamlMessages is set and parsing produced a message;
        // the decoded form is preferred.
        if (this.options.LogSamlMessages && result.ValidatedMessage != null)
        {
            this.logger.LogDebug("Received SAML message:\n" + (result.ValidatedMessage.DecodedRawSamlMessage ?? result.ValidatedMessage.RawSamlMessage));
        }

        if (result.IsError)
        {
            // Errors are logged with a summary of the message, and DebugDetails go only to the
            // debug level.
            this.logger.LogError($"{result.ErrorDescription}\n{new ValidatedSamlMessageLog(result.ValidatedMessage)}");
            if (!string.IsNullOrWhiteSpace(result.DebugDetails))
            {
                this.logger.LogDebug(result.DebugDetails);
            }
        }
        else
        {
            this.logger.LogTrace("SAML {MessageType} validation successful", messageType);
        }

        // Validation failures are returned in the result, never thrown here.
        return result;
    }
}
