using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// The settings of one service provider scheme, built per request from Saml2pAuthenticationOptions.
/// </summary>
public class SamlSpOptions : SamlOptions
{
    public string EntityId { get; set; }
    public PathString AcsPath { get; set; }
    public PathString SloPath { get; set; }
    public PathString ArsPath { get; set; }
    public string ProtocolBinding { get; set; }
    public string NameIdClaimType { get; set; }
    public string SignOutScheme { get; set; }
    public string IdPSessionIndexClaimType { get; set; }
    public bool AuthenticationRequestsSigned { get; set; }
    public bool RequireEncryptedAssertions { get; set; }
    public bool ForceAuthentication { get; set; }
    public bool RequireSamlMessageDestination { get; set; }
    public bool RequireSignedLogoutRequests { get; set; }
    public bool RequireSignedLogoutResponses { get; set; }
    public bool RequireAuthenticatedUserForLogoutRequests { get; set; }
    public bool WantAssertionsSigned { get; set; }
    public bool ThrowOnLogoutErrors { get; set; }
    public bool RequireSignedArtifactResponses { get; set; }
    public bool RequireSignedArtifactResolveRequests { get; set; }
    public bool SkipAuthnContextCheck { get; set; }
    public X509Certificate2 SigningCertificate { get; set; }
    public X509Certificate2 EncryptionCertificate { get; set; }
    public ICollection<X509Certificate2> ValidationCertificates { get; set; }
    public ICollection<string> AllowedIdPs { get; set; }
    public ICollection<string> AllowedIdpInitiatedRelayStates { get; set; }
    public ServiceProviderMetadataOptions MetadataOptions { get; set; }
    public RequestedAuthenticationContext RequestedAuthenticationContext { get; set; }
    public Saml2Subject AuthenticationRequestSubject { get; set; }
    public NameIdPolicy NameIdPolicy { get; set; }
    public SamlCspOptions CspOptions { get; set; }
    public SigningOptions SigningOptions { get; set; } = new();

    /// <summary>
    /// The absolute URL of the assertion consumer service for the current request's host and path base.
    /// </summary>
    public string GetSamlSpAcsEndpoint(HttpContext context) => GetEndpoint(context, AcsPath);

    /// <summary>
    /// The absolute URL of the single logout service for the current request's host and path base.
    /// </summary>
    public string GetSamlSloEndpoint(HttpContext context) => GetEndpoint(context, SloPath);

    /// <summary>
    /// The absolute URL of the artifact resolution service for the current request's host and path base.
    /// </summary>
    public string GetSamlArsEndpoint(HttpContext context) => GetEndpoint(context, ArsPath);

    private static string GetEndpoint(HttpContext context, PathString path)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        return UriHelper.BuildAbsolute(context.Request.Scheme, context.Request.Host, context.Request.PathBase, path);
    }
}
