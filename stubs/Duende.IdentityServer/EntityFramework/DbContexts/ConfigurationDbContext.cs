// Stand-in for IdentityServer's EF configuration context (identity providers only).
using Duende.IdentityServer.EntityFramework.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Duende.IdentityServer.EntityFramework.DbContexts;

/// <summary>
/// The configuration database: the IdentityProviders table, its scheme unique.
/// </summary>
public class ConfigurationDbContext : DbContext, IConfigurationDbContext
{
    public ConfigurationDbContext(DbContextOptions<ConfigurationDbContext> options) : base(options)
    {
    }

    public DbSet<Entities.IdentityProvider> IdentityProviders { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Entities.IdentityProvider>(idp =>
        {
            idp.Property(x => x.Scheme).HasMaxLength(200).IsRequired();
            idp.Property(x => x.Type).HasMaxLength(20).IsRequired();
            idp.HasIndex(x => x.Scheme).IsUnique();
        });
    }
}
