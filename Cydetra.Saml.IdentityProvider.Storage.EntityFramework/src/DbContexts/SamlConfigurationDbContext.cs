/*
 * An Entity Framework Core context that stores SAML service providers. While building its model,
 * it first resolves the store options, then applies an optional default schema, and then registers
 * the service-provider entity mappings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Options;
using ServiceProvider = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;

public class SamlConfigurationDbContext : DbContext, ISamlConfigurationDbContext
{
    /// <summary>
    /// This can be assigned before the model is first built. If it is still null at that point,
    /// OnModelCreating fills it from the context's internal service provider.
    /// </summary>
    public SamlConfigurationStoreOptions StoreOptions { get; set; }
    public SamlConfigurationDbContext(DbContextOptions<SamlConfigurationDbContext> options) : base(options)
    {
        
    }
    
    public DbSet<ServiceProvider> ServiceProviders { get; set; }
    /// <summary>
    /// Meets the interface's parameterless SaveChangesAsync by forwarding to the base
    /// implementation, which returns the number of entries written.
    /// </summary>
    public Task<int> SaveChangesAsync() => base.SaveChangesAsync();
    
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        if (StoreOptions == null)
        {
            StoreOptions = this.GetService<SamlConfigurationStoreOptions>();
            if (StoreOptions == null)
            {
                throw new ArgumentNullException("No SamlConfigurationStoreOptions found in service provider");
            }
        }

        // A null, empty or whitespace schema leaves the database provider's own default schema in
        // place.
        if (!string.IsNullOrWhiteSpace(StoreOptions.DefaultSchema))
        {
            modelBuilder.HasDefaultSchema(StoreOptions.DefaultSchema);
        }
        modelBuilder.ConfigureServiceProviderContext();
        base.OnModelCreating(modelBuilder);
    }
}
