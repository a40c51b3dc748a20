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
/// A signed LogoutRequest by HTTP-POST when the endpoint's binding is POST, otherwise by HTTP-Redirect,
/// delivered through the request generator base.
/// </summary>
public class SamlSloRequestGenerator : BaseRequestGenerator, ISamlSloRequestGenerator
{
    private readonly IDateTimeService dateTimeService;
    private readonly SamlIdpOptions options;

    /// <summary>
    /// The NameID of the request being created; set by CreateLogoutRequest for CreateRequest.
    /// </summary>
    private string nameId;

    public SamlSloRequestGenerator(
        ISamlBindingService bindingService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        IDateTimeService dateTimeService,
        ISamlMessageXmlSerializer samlMessageXmlSerializer,
        SamlIdpOptions options,
        SigningOptions signingOptions,
        ILogger<ISamlRequestGenerator> logger)
        : base(bindingService, artifactService, signingCertificateStore, artifactStore, options, options?.CspOptions, signingOptions, logger, samlMessageXmlSerializer)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<GeneratedMessage> CreateLogoutRequest(string issuer, Service destination, string nameId)
    {
        // Whitespace-only issuer and nameId values are rejected just like null.
        if (string.IsNullOrWhiteSpace(issuer)) throw new ArgumentNullException(nameof(issuer));
        if (destination == null) throw new ArgumentNullException(nameof(destination));
        if (string.IsNullOrWhiteSpace(nameId)) throw new ArgumentNullException(nameof(nameId));

        // The base class calls back into CreateRequest, which reads this field. It must therefore
        // be set before either Create...BindingRequest call.
        this.nameId = nameId;
        var destinationUri = new Uri(destination.Location);
        // Only the exact POST binding URI gets POST. Every other binding, including artifact or
        // SOAP, falls back to HTTP-Redirect.
        return destination.Binding == SamlConstants.BindingUris.HttpPost
            ? await this.CreatePostBindingRequest(new EntityId(issuer), destinationUri)
            : await this.CreateRedirectBindingRequest(new EntityId(issuer), destinationUri);
    }

    protected override Task<SamlRequest> CreateRequest(EntityId issuer, Uri destination)
    {
        var now = this.dateTimeService.GetCurrentUtcDateTime().UtcDateTime;
        return Task.FromResult(new SamlRequest
        {
            Type = SamlMessageType.LogoutRequest,
            Issuer = issuer,
            Destination = destination,
            IssueInstant = now.ToSamlDateTimeString(),
            NotOnOrAfter = now.Add(this.options.MessageTrustLength).ToSamlDateTimeString(),
            Reason = SamlLogoutReasons.User,
            NameId = new Saml2NameIdentifier(this.nameId)
        });
    }
}
