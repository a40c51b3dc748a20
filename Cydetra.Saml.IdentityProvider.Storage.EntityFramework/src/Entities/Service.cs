/*
 * The shared shape of a service provider's endpoints. The mapping gives each subclass its own
 * table, so the three endpoint kinds are stored separately.
 */
namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;

public abstract class Service
{
    public int Id { get; set; }
    public string Binding { get; set; }
    public string Location { get; set; }
    public int Index { get; set; }
    public bool IsDefault { get; set; }
    public ServiceProvider ServiceProvider { get; set; }

}

public class SingleLogoutService : Service
{

}

public class AssertionConsumerService : Service
{
}

public class ArtifactResolutionService : Service
{

}
