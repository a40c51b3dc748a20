using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// Settings of the SAML identity provider: where its endpoints live, how it signs and what it asks
/// of the service providers it serves.
/// </summary>
public class SamlIdpOptions : SamlOptions
{
    /// <summary>
    /// The base path of the endpoints: "/saml" serves /saml/metadata, /saml/sso, /saml/slo and /saml/ars.
    /// </summary>
    public string SamlEndpoint { get; set; } = "/saml";

    /// <summary>
    /// The Content-Security-Policy sent with the auto-post pages.
    /// </summary>
    public SamlCspOptions CspOptions { get; set; } = new SamlCspOptions();

    /// <summary>
    /// How a sign-on request waits for the user to sign in.
    /// </summary>
    public SamlUserInteractionOptions UserInteraction { get; set; } = new SamlUserInteractionOptions();

    /// <summary>
    /// What the published metadata says about its validity, organization and contacts.
    /// </summary>
    public MetadataOptions MetadataOptions { get; set; } = new MetadataOptions();

    /// <summary>
    /// Whether AuthnRequests must be signed; a service provider's own setting wins.
    /// </summary>
    public bool WantAuthenticationRequestsSigned { get; set; }

    /// <summary>
    /// Whether LogoutRequests and LogoutResponses from service providers must be signed.
    /// </summary>
    public bool RequireSignedLogoutMessages { get; set; }

    /// <summary>
    /// Whether ArtifactResolve requests must be signed; a service provider's own setting wins.
    /// </summary>
    public bool RequireSignedArtifactResolveRequests { get; set; }

    /// <summary>
    /// The NameID format used when neither the request nor the service provider asks for one.
    /// </summary>
    public string DefaultNameIdFormat { get; set; } = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";

    /// <summary>
    /// The claim whose value becomes the NameID of an assertion.
    /// </summary>
    public string NameIdClaimType { get; set; } = "sub";

    /// <summary>
    /// The algorithm URI the identity provider signs its messages and assertions with.
    /// </summary>
    public string SignatureAlgorithm { get; set; } = System.Security.Cryptography.Xml.SignedXml.XmlDsigRSASHA256Url;

    /// <summary>
    /// The algorithm URI of the digests in its XML signatures.
    /// </summary>
    public string DigestAlgorithm { get; set; } = System.Security.Cryptography.Xml.SignedXml.XmlDsigSHA256Url;

    /// <summary>
    /// The algorithm URI that canonicalizes the XML it signs.
    /// </summary>
    public string CanonicalizationMethod { get; set; } = System.Security.Cryptography.Xml.SignedXml.XmlDsigExcC14NTransformUrl;

    /// <summary>
    /// The absolute URL of an endpoint ("metadata", "sso", "slo" or "ars") under the host's root URL.
    /// </summary>
    public string GetEndpointUrl(string rootUrl, string endpoint)
    {
        if (string.IsNullOrWhiteSpace(rootUrl)) throw new ArgumentNullException(nameof(rootUrl));

        return rootUrl.TrimEnd('/') + this.SamlEndpoint.EnsureTrailingSlash() + endpoint;
    }

    /// <summary>
    /// The signing algorithms as the signing services take them.
    /// </summary>
    public SigningOptions ToSigningOptions()
    {
        return new SigningOptions
        {
            SignatureAlgorithm = this.SignatureAlgorithm,
            DigestAlgorithm = this.DigestAlgorithm,
            CanonicalizationMethod = this.CanonicalizationMethod
        };
    }
}

/// <summary>
/// How a sign-on request is kept while the user signs in at the host's login page.
/// </summary>
public class SamlUserInteractionOptions
{
    /// <summary>
    /// The query parameter of the return URL naming the stored request.
    /// </summary>
    public string RequestIdParameter { get; set; } = "requestId";

    /// <summary>
    /// How long a stored request can be resumed.
    /// </summary>
    public TimeSpan RequestLifetime { get; set; } = TimeSpan.FromMinutes(30);
}
