/*
 * Maps one claim type to a replacement claim type for a single service provider.
 */
namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

public class SamlClaimMap
{
    public int Id { get; set; }
    public string OriginalClaimType { get; set; }   
    public string NewClaimType { get; set; }
    public ServiceProvider ServiceProvider { get; set; }
}
