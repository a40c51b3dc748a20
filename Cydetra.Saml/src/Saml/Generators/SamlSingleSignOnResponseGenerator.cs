using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Builds the Response to a validated AuthnRequest: a bearer assertion for the service provider's
/// assertion consumer service, with the user's NameID, the authentication statement and the claims
/// the claims service gives as attributes. Signing and encryption follow the service provider's settings.
/// </summary>
public class SamlSingleSignOnResponseGenerator : BaseResponseGenerator, ISamlSingleSignOnResponseGenerator
{
    private const string UnspecifiedAuthnContext = "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified";

    private readonly ISamlClaimsService claimsService;
    private readonly IDateTimeService dateTimeService;
    private readonly SamlIdpOptions options;

    public SamlSingleSignOnResponseGenerator(
        ISamlBindingService bindingService,
        ISamlSigningService signingService,
        ISamlEncryptionService encryptionService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        ISamlClaimsService claimsService,
        IDateTimeService dateTimeService,
        SamlIdpOptions options,
        SigningOptions signingOptions,
        ILogger<ISamlResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer)
        : base(bindingService, signingService, encryptionService, artifactService, signingCertificateStore, artifactStore, options, options?.CspOptions, signingOptions, logger, samlMessageXmlSerializer)
    {
        this.claimsService = claimsService ?? throw new ArgumentNullException(nameof(claimsService));
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    protected override async Task<SamlResponse> CreateResponse(ValidatedSamlMessage request, string issuerUri)
    {
        if (request.Subject == null) throw new SamlMessageGeneratorException("No user to issue an assertion for");
        if (request.ResponseDestination == null) throw new SamlMessageGeneratorException("No assertion consumer service to respond to");

        var now = this.dateTimeService.GetCurrentUtcDateTime().UtcDateTime;
        // The same expiry is used for the assertion conditions and the bearer confirmation.
        var notOnOrAfter = now.Add(this.options.MessageTrustLength);
        var samlRequest = request.Message as SamlRequest;
        // The audience is the service provider's entity id, falling back to the client id when no
        // service provider is set.
        var audience = request.ServiceProvider?.EntityId ?? request.Client?.ClientId;

        // An assertion is never issued without a NameID. A missing claim throws rather than
        // sending an empty subject.
        var nameIdValue = request.Subject.FindFirst(this.options.NameIdClaimType)?.Value
            ?? throw new SamlMessageGeneratorException($"The user has no '{this.options.NameIdClaimType}' claim for the NameID");
        // The format is chosen from the request's NameIDPolicy, then the service provider's
        // setting, then the default. It must be an absolute URI, or the Uri constructor throws.
        var nameIdFormat = samlRequest?.NameIdPolicy?.Format ?? request.ServiceProvider?.NameIdentifierFormat ?? this.options.DefaultNameIdFormat;

        var assertion = new Saml2Assertion(new Saml2NameIdentifier(issuerUri))
        {
            IssueInstant = now,
            Subject = new Saml2Subject(new Saml2NameIdentifier(nameIdValue, new Uri(nameIdFormat))),
            Conditions = new Saml2Conditions { NotBefore = now.AddSeconds(-this.options.TimeComparisonTolerance), NotOnOrAfter = notOnOrAfter }
        };
        assertion.Conditions.AudienceRestrictions.Add(new Saml2AudienceRestriction(audience));
        assertion.Subject.SubjectConfirmations.Add(new Saml2SubjectConfirmation(Saml2Constants.ConfirmationMethods.Bearer, new Saml2SubjectConfirmationData
        {
            InResponseTo = samlRequest?.Id,
            NotOnOrAfter = notOnOrAfter,
            Recipient = new Uri(request.ResponseDestination.Location)
        }));

        // The authentication instant comes from auth_time, falling back to now.
        assertion.Statements.Add(new Saml2AuthenticationStatement(new Saml2AuthenticationContext(new Uri(UnspecifiedAuthnContext)), GetAuthenticationTime(request.Subject, now))
        {
            // SessionIndex is omitted when the user has no "sid" claim.
            SessionIndex = request.Subject.FindFirst("sid")?.Value
        });

        var claims = await this.claimsService.GetClaims(request.Subject, request.Client, request.ServiceProvider);
        // Claims are grouped by type, so two "role" claims become one "role" attribute with two
        // values.
        var attributes = claims
            .GroupBy(x => x.Type)
            .Select(x => new Saml2Attribute(x.Key, x.Select(claim => claim.Value)))
            .ToList();
        // The statement is added only when there are attributes. An empty AttributeStatement is
        // not valid SAML.
        if (attributes.Count > 0)
        {
            assertion.Statements.Add(new Saml2AttributeStatement(attributes));
        }

        return new SamlResponse
        {
            Type = SamlMessageType.Response,
            Issuer = new(issuerUri),
            IssueInstant = now.ToSamlDateTimeString(),
            Destination = new Uri(request.ResponseDestination.Location),
            InResponseTo = samlRequest?.Id,
            Status = new SamlResponseStatus(SamlStatusCodes.Success),
            Assertion = assertion
        };
    }

    private static DateTime GetAuthenticationTime(ClaimsPrincipal subject, DateTime now)
    {
        return long.TryParse(subject.FindFirst("auth_time")?.Value, out var seconds)
            ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime
            : now;
    }
}
