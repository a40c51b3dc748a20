/*
 * Builds a SAML LogoutResponse answering a validated logout request, as the CreateResponse
 * override of BaseResponseGenerator. Of the two constructors, one also passes signing and
 * encryption services to the base class, and the other omits them. Only the clock is kept locally.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.Generators;

public class SamlBaseSingleLogoutResponseGenerator : BaseResponseGenerator, ISamlSingleLogoutResponseGenerator {
    private readonly IDateTimeService dateTimeService;

    /// <summary>
    /// This overload forwards signing and encryption services to the base class; its logger is
    /// typed for the general response generator interface.
    /// </summary>
    protected SamlBaseSingleLogoutResponseGenerator(
        ISamlBindingService bindingService,
        ISamlSigningService signingService,
        ISamlEncryptionService encryptionService,
        ISamlArtifactService artifactService,
        IDateTimeService dateTimeService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        SamlOptions samlOptions,
        SamlCspOptions cspOptions,
        SigningOptions signingOptions,
        ILogger<ISamlResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer) : base(bindingService, signingService, encryptionService, artifactService, signingCertificateStore, artifactStore, samlOptions, cspOptions, signingOptions, logger, samlMessageXmlSerializer) {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
    }

    /// <summary>
    /// This overload forwards no signing or encryption services and takes a logger typed for the
    /// single logout response generator.
    /// </summary>
    protected SamlBaseSingleLogoutResponseGenerator(
        ISamlBindingService bindingService,
        IDateTimeService dateTimeService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        SamlOptions samlOptions,
        SamlCspOptions cspOptions,
        SigningOptions signingOptions,
        ILogger<ISamlSingleLogoutResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer) : base(bindingService, artifactService, signingCertificateStore, artifactStore, samlOptions, cspOptions, signingOptions, logger, samlMessageXmlSerializer) {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
    }

    /// <summary>
    /// Rejects any message that is not a SamlRequest. Otherwise it returns a LogoutResponse stamped
    /// with the current UTC time and addressed to the request's response destination location.
    /// InResponseTo is set to the request ID, and the status is always Success.
    /// </summary>
    protected override Task<SamlResponse> CreateResponse(ValidatedSamlMessage request, string issuerUri) {
        var issueInstant = dateTimeService.GetCurrentUtcDateTime();

        if (request.Message is not SamlRequest) {
            throw new InvalidOperationException("SAMLResponse generator received null SAMLRequest");
        }

        var response = new SamlResponse {
            Type = "LogoutResponse",
            Issuer = new(issuerUri),
            IssueInstant = issueInstant.UtcDateTime.ToSamlDateTimeString(),
            Destination = new(request.ResponseDestination.Location),
            InResponseTo = request.Message.Id,
            Status = new("urn:oasis:names:tc:SAML:2.0:status:Success")
        };

        return Task.FromResult(response);
    }
}
