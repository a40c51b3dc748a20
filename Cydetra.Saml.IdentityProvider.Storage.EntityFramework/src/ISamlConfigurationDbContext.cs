/*
 * The contract of the configuration context: the service provider set, a save that returns the
 * count of written entries, and disposal.
 */
using Microsoft.EntityFrameworkCore;
using ServiceProvider = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework;

public interface ISamlConfigurationDbContext : IDisposable
{
    DbSet<ServiceProvider> ServiceProviders { get; set; }
    Task<int> SaveChangesAsync();
}
