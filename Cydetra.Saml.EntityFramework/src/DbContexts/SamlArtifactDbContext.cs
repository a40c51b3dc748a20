/*
 * An Entity Framework Core context exposes stored SAML artifacts and builds their table model.
 * During model creation it takes its store options from the StoreOptions property or, if that is
 * unset, from the context's service provider, then applies the schema and entity mapping.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Cydetra.Saml.EntityFramework.Entities;
using Cydetra.Saml.EntityFramework.Extensions;
using Cydetra.Saml.EntityFramework.Options;

namespace Cydetra.Saml.EntityFramework.DbContexts;

/// <summary>
/// DbContext for artifacts
/// </summary>
/// <seealso cref="DbContext" />
/// <seealso cref="ISamlArtifactDbContext" />
public class SamlArtifactDbContext : DbContext, ISamlArtifactDbContext
{
    /// <inheritdoc/>
    public DbSet<SamlArtifactData> SamlArtifacts { get; set; } = null!;

    /// <inheritdoc/>
    public SamlArtifactStoreOptions StoreOptions { get; set; } = null!;

    /// <inheritdoc/>
    public SamlArtifactDbContext(DbContextOptions<SamlArtifactDbContext> options)
        : base(options)
    {
    }

    /// <inheritdoc/>
    public virtual Task<int> SaveChangesAsync()
    {
        // The parameterless overload satisfies ISamlArtifactDbContext and delegates to the base
        // save, so callers of the interface get the standard change-tracking save.
        return base.SaveChangesAsync();
    }

    /// <inheritdoc/>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // A caller can assign StoreOptions before the model is built to bypass the
        // service-provider lookup.
        if (StoreOptions == null)
        {
            StoreOptions = this.GetService<SamlArtifactStoreOptions>();
            if (StoreOptions == null)
            {
                throw new ArgumentNullException("No SamlArtifactStoreOptions found in service provider");
            }
        }

        // A null, empty or whitespace schema leaves the database provider's default schema in
        // effect.
        if (!string.IsNullOrWhiteSpace(StoreOptions.DefaultSchema))
        {
            modelBuilder.HasDefaultSchema(StoreOptions.DefaultSchema);
        }

        modelBuilder.ConfigureSamlArtifactDbContext();

        base.OnModelCreating(modelBuilder);
    }
}
