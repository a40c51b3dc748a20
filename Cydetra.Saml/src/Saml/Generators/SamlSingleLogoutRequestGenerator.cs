/*
 * Builds the service provider's SAML LogoutRequest for the currently signed-in user. The NameID
 * comes from the name ID service for the configured sign-out scheme and claim type. A session
 * index is added only when a session index claim type is configured and the principal
 * authenticated under that scheme carries that claim. The request expires two minutes after it is
 * issued.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

public class SamlSingleLogoutRequestGenerator : BaseRequestGenerator, ISamlSingleLogoutRequestGenerator {
    private readonly IDateTimeService dateTimeService;
    private readonly SamlSpOptions samlOptions;
    private readonly ISamlNameIdService nameIdService;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ILogger<ISamlSingleLogoutRequestGenerator> logger;

    public SamlSingleLogoutRequestGenerator(
        ISamlBindingService bindingService,
        IDateTimeService dateTimeService,
        ISamlNameIdService nameIdService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        IHttpContextAccessor httpContextAccessor,
        SamlSpOptions samlOptions,
        SigningOptions signingOptions,
        ILogger<ISamlSingleLogoutRequestGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer) : base(bindingService, artifactService, signingCertificateStore, artifactStore, samlOptions, samlOptions?.CspOptions, signingOptions, logger, samlMessageXmlSerializer) {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.nameIdService = nameIdService ?? throw new ArgumentNullException(nameof(nameIdService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.samlOptions = samlOptions;
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    /// <summary>
    /// Both the NameID and the optional session index are resolved against the same SignOutScheme.
    /// For example, a request issued at 10:00:00Z gets NotOnOrAfter 10:02:00Z.
    /// </summary>
    protected override async Task<SamlRequest> CreateRequest(EntityId issuer, Uri destination) {
        var issueInstant = dateTimeService.GetCurrentUtcDateTime();

        logger.LogDebug("Using claim type of '" + samlOptions.NameIdClaimType + "' for logout NameID");
        var nameId = await nameIdService.GetCurrentUser(samlOptions.SignOutScheme, samlOptions.NameIdClaimType);

        // Stays null when no claim type is configured, when authentication yields no principal, or
        // when the claim is missing or has a null value; in each of these cases the request
        // carries no SessionIndex.
        string sessionIndex = null;
        if (!string.IsNullOrWhiteSpace(samlOptions.IdPSessionIndexClaimType)) {
            var principal = await GetClaimsPrincipal(samlOptions.SignOutScheme);
            var idPSessionIndexClaim = principal?.FindFirst(samlOptions.IdPSessionIndexClaimType);

            if (idPSessionIndexClaim?.Value != null) {
                sessionIndex = idPSessionIndexClaim.Value;
            }
        }

        var request = new SamlRequest {
            Type = "LogoutRequest",
            Destination = destination,
            Issuer = issuer,
            NameId = nameId,
            IssueInstant = issueInstant.UtcDateTime.ToSamlDateTimeString(),
            NotOnOrAfter = issueInstant.UtcDateTime.AddMinutes(2).ToSamlDateTimeString(),
            Reason = "urn:oasis:names:tc:SAML:2.0:logout:user",
            SessionIndex = sessionIndex
        };

        return request;
    }

    /// <summary>
    /// Re-authenticates the current HTTP context against the given scheme and returns its
    /// principal, or null when the result is null. It needs an active HttpContext from the
    /// accessor.
    /// </summary>
    internal virtual async Task<ClaimsPrincipal> GetClaimsPrincipal(string authenticationScheme) {
        var result = await httpContextAccessor.HttpContext.AuthenticateAsync(authenticationScheme);
        return result?.Principal;
    }
}
