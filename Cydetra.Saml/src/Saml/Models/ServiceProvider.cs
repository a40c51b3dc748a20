using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.Models;

/// <summary>
/// Settings for one service provider partner. Nullable flags leave the choice unset rather than
/// forcing true or false.
/// </summary>
public class ServiceProvider
{
    /// <summary>
    /// Identifier for the SAML entity (SP).
    /// </summary>
    public string EntityId { get; set; }

    /// <summary>
    /// Certificate used to validate message signatures.
    /// </summary>
    public List<X509Certificate2> SigningCertificates { get; set; } = new List<X509Certificate2>();

    /// <summary>
    /// Encryption certificate.
    /// </summary>
    public X509Certificate2 EncryptionCertificate { get; set; }

    /// <summary>
    /// Mapping of assertion attributes to client_id/claim values
    /// </summary>
    public IDictionary<string, string> ClaimsMapping { get; set; }

    /// <summary>
    /// Whether to encrypt assertions from comming to this service provider.
    /// </summary>
    public bool EncryptAssertions { get; set; } = false;
    
    /// <summary>
    /// Whether to sign assertions before sending it to the service provider
    /// </summary>
    public bool SignAssertions { get; set; } = true;

    /// <summary>
    /// Indicates whether a Service Provider (SP) requires messages containing a <AuthnRequest>
    /// element to be signed.
    /// </summary>
    public bool? RequireAuthenticationRequestsSigned { get; set; }

    /// <summary>
    /// Indicates whether a service provider (SP) requires responses to artifact resolve requests to be signed
    /// when the HTTP Artifact binding is in use.
    /// </summary>
    public bool? RequireSignedArtifactResponses { get; set; }

    /// <summary>
    /// Indicates whether a service provider (SP) requires artifact resolve requests to be signed
    /// when the HTTP Artifact binding is in use.
    /// </summary>
    public bool? RequireSignedArtifactResolveRequests { get; set; }

    /// <summary>
    /// Indicates whether a service provider supports unsolicited responses (authentication responses that are not in response to a request).
    /// </summary>
    public bool AllowIdpInitiatedSso { get; set; } = false;

    /// <summary>
    /// The binding type to use for delivery of the artifact back to the service provider.
    /// </summary>
    public string ArtifactDeliveryBindingType { get; set; }

    /// <summary>
    /// If set service providers will enforce the use of this specific requested Name ID format in a response.
    /// </summary>
    public string? NameIdentifierFormat { get; set; }

    /// <summary>
    /// Optional SLO endpoints.
    /// </summary>
    public List<Service> SingleLogoutServices { get; set; } = new List<Service>();

    /// <summary>
    /// Assertion consumer service endpoints.
    /// </summary>
    public List<Service> AssertionConsumerServices { get; set; } = new List<Service>();

    /// <summary>
    /// The configured artifact resolution service (ARS) endpoints.
    /// </summary>
    public List<Service> ArtifactResolutionServices { get; set; } = new List<Service>();

    /// <summary>
    /// Indicates whether a service provider requires validation that messages provide an explicitly
    /// expected destination that matches the actual URL on which the message is received. 
    /// </summary>
    public bool RequireSamlMessageDestination { get; set; } = true;
}
