using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

/// <summary>
/// A signed LogoutRequest by HTTP-POST when the endpoint's binding is POST, otherwise by HTTP-Redirect.
/// </summary>
public class SamlSloRequestGenerator : ISamlSloRequestGenerator
{
    private readonly ISamlBindingService bindingService;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;
    private readonly SamlIdpOptions options;
    private readonly SigningOptions signingOptions;
    private readonly ILogger<ISamlSloRequestGenerator> logger;

    public SamlSloRequestGenerator(
        ISamlBindingService bindingService,
        ISamlSigningCertificateStore signingCertificateStore,
        IDateTimeService dateTimeService,
        ISamlMessageXmlSerializer samlMessageXmlSerializer,
        SamlIdpOptions options,
        SigningOptions signingOptions,
        ILogger<ISamlSloRequestGenerator> logger)
    {
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<GeneratedMessage> CreateLogoutRequest(string issuer, Service destination, string nameId)
    {
        if (string.IsNullOrWhiteSpace(issuer)) throw new ArgumentNullException(nameof(issuer));
        if (destination == null) throw new ArgumentNullException(nameof(destination));
        if (string.IsNullOrWhiteSpace(nameId)) throw new ArgumentNullException(nameof(nameId));

        var now = this.dateTimeService.GetCurrentUtcDateTime().UtcDateTime;
        var request = new SamlRequest
        {
            Type = SamlMessageType.LogoutRequest,
            Issuer = new EntityId(issuer),
            Destination = new Uri(destination.Location),
            IssueInstant = now.ToSamlDateTimeString(),
            NotOnOrAfter = now.Add(this.options.MessageTrustLength).ToSamlDateTimeString(),
            Reason = SamlLogoutReasons.User,
            NameId = new Saml2NameIdentifier(nameId)
        };

        var requestXml = this.samlMessageXmlSerializer.Serialize(request);
        if (this.options.LogSamlMessages)
        {
            this.logger.LogDebug("Generated SAML request:\n" + requestXml.OuterXml);
        }

        var signingCertificate = await this.signingCertificateStore.GetSigningCertificate();
        if (destination.Binding == SamlConstants.BindingUris.HttpPost)
        {
            var html = await this.bindingService.CreatePostBindingHtml(new PostBindingRequest
            {
                Message = requestXml,
                MessageParameter = "SAMLRequest",
                Destination = destination.Location,
                SignatureAlgorithm = this.signingOptions.SignatureAlgorithm,
                SigningCertificate = signingCertificate,
                SigningOptions = this.signingOptions
            });
            return new GeneratedPostMessage { Message = request, FormPostHtml = html, CspOptions = this.options.CspOptions };
        }

        var queryString = await this.bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
        {
            Message = requestXml,
            MessageParameter = "SAMLRequest",
            SignatureAlgorithm = this.signingOptions.SignatureAlgorithm,
            SigningCertificate = signingCertificate,
            SigningOptions = this.signingOptions
        });
        return new GeneratedRedirectMessage { Message = request, QueryString = queryString };
    }
}
