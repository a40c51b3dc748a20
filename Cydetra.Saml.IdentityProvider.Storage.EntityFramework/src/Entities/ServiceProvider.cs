/*
 * Describes one registered service provider: its unique entity ID, its certificates, its endpoint
 * lists, its claim mappings, and its signing, encryption and SSO settings. Each child collection
 * points back through its own ServiceProvider property and is deleted along with the provider. The
 * nullable booleans can hold null as a value distinct from false.
 */
namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

public class ServiceProvider
{
    public int Id { get; set; }
    
    public string EntityId { get; set; }
   
    public List<SigningCertificate> SigningCertificates { get; set; }

    /// <summary>
    /// Stored as raw bytes. Unlike signing certificates, only one encryption certificate is kept
    /// per provider.
    /// </summary>
    public byte[] EncryptionCertificate { get; set; }
   
    public List<SingleLogoutService> SingleLogoutServices { get; set; }
   
    public List<AssertionConsumerService> AssertionConsumerServices { get; set; }
   
    public List<ArtifactResolutionService> ArtifactResolutionServices { get; set; }
    
    public List<SamlClaimMap> ClaimsMapping { get; set; }
    
    public bool SignAssertions { get; set; }
    
    public bool EncryptAssertions { get; set; }
    
    public bool RequireSamlMessageDestination { get; set; }
    
    public bool AllowIdpInitiatedSso { get; set; }
    public bool? RequireAuthenticationRequestsSigned { get; set; }

    public string ArtifactDeliveryBindingType { get; set; }

    public bool? RequireSignedArtifactResponses { get; set; }

    public bool? RequireSignedArtifactResolveRequests { get; set; }

    public string NameIdentifierFormat { get; set; }
}

public class SigningCertificate
{
    public int Id { get; set; }

    public byte[] Certificate { get; set; }

    public ServiceProvider ServiceProvider { get; set; }
}
