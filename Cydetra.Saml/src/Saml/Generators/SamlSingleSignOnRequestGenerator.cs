/*
 * Builds the service provider's SAML AuthnRequest. Nearly every field is copied from
 * SamlSpOptions: forced authentication, requested authentication context, protocol binding,
 * allowed identity providers, NameID policy and subject. The issuer and destination come from the
 * caller, and the issue instant comes from the clock service. The assertion consumer service URL
 * is derived from the current HTTP context.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.Generators;

public class SamlSingleSignOnRequestGenerator : BaseRequestGenerator, ISamlSingleSignOnRequestGenerator {
    private readonly IDateTimeService dateTimeService;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly SamlSpOptions samlOptions;

    public SamlSingleSignOnRequestGenerator(
        ISamlBindingService bindingService,
        IDateTimeService dateTimeService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        IHttpContextAccessor httpContextAccessor,
        SamlSpOptions samlOptions,
        SigningOptions signingOptions,
        ILogger<ISamlSingleSignOnRequestGenerator> logger,
        ISamlMessageXmlSerializer samlRequestSerializer) : base(bindingService, artifactService, signingCertificateStore, artifactStore, samlOptions, samlOptions?.CspOptions, signingOptions, logger, samlRequestSerializer) {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.samlOptions = samlOptions;
    }

    /// <summary>
    /// Unlike the logout request, no NotOnOrAfter is set. The request is created synchronously and
    /// wrapped in a completed task.
    /// </summary>
    protected override Task<SamlRequest> CreateRequest(EntityId issuer, Uri destination) {
        var issueInstant = dateTimeService.GetCurrentUtcDateTime();

        var request = new SamlRequest {
            Type = "AuthnRequest",
            Version = Saml2Constants.Version,
            AssertionConsumerServiceUrl = new(samlOptions.GetSamlSpAcsEndpoint(httpContextAccessor.HttpContext)),
            Destination = destination,
            Issuer = issuer,
            ForceAuthentication = samlOptions.ForceAuthentication,
            RequestedAuthenticationContext = samlOptions.RequestedAuthenticationContext,
            ProtocolBinding = samlOptions.ProtocolBinding,
            IssueInstant = issueInstant.UtcDateTime.ToSamlDateTimeString(),
            AllowedIdPs = samlOptions.AllowedIdPs,
            NameIdPolicy = samlOptions.NameIdPolicy,
            Subject = samlOptions.AuthenticationRequestSubject
        };

        return Task.FromResult(request);
    }
}
