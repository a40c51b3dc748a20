/*
 * Sets up the tables, keys, length limits and relationships for service providers and their child
 * entities on an Entity Framework Core model builder. The configuration context calls this after
 * setting any default schema, so every table named here is created in that schema.
 */
using Microsoft.EntityFrameworkCore;
using ServiceProvider = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider;
namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;

public static class ModelBuilderExtensions
{
    public static void ConfigureServiceProviderContext(this ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ServiceProvider>(serviceProvider =>
        {
            serviceProvider.ToTable("ServiceProviders");
            serviceProvider.HasKey(x => x.Id);
            // EntityId is required and limited to 200 characters. The unique index makes the
            // database reject a second provider with the same value.
            serviceProvider.Property(x => x.EntityId).HasMaxLength(200).IsRequired();
            serviceProvider.HasIndex(x => x.EntityId).IsUnique();
            // Every child relationship is required and cascades. Deleting a provider therefore
            // deletes its certificates, endpoints and claim mappings, and a child cannot be saved
            // without a parent.
            serviceProvider.HasMany(x => x.SigningCertificates)
                .WithOne(x => x.ServiceProvider)
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);
            serviceProvider.HasMany(x => x.SingleLogoutServices)
                .WithOne(x => x.ServiceProvider)
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);
            serviceProvider.HasMany(x => x.AssertionConsumerServices)
                .WithOne(x => x.ServiceProvider)
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);
            serviceProvider.HasMany(x => x.ArtifactResolutionServices)
                .WithOne(x => x.ServiceProvider)
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);
            serviceProvider.HasMany(x => x.ClaimsMapping)
                .WithOne(x => x.ServiceProvider)
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);
        });

        // All three endpoint types follow the same rules: each has its own table, and Binding and
        // Location are required and capped at 2000 characters. Index and IsDefault are left to the
        // default conventions.
        modelBuilder.Entity<Entities.SingleLogoutService>(service =>
        {
            service.ToTable("ServiceProviderSingleLogoutServices");
            service.HasKey(x => x.Id);
            service.Property(x => x.Binding).HasMaxLength(2000).IsRequired();
            service.Property(x => x.Location).HasMaxLength(2000).IsRequired();
        });

        modelBuilder.Entity<Entities.AssertionConsumerService>(service =>
        {
            service.ToTable("ServiceProviderAssertionConsumerServices");
            service.HasKey(x => x.Id);
            service.Property(x => x.Binding).HasMaxLength(2000).IsRequired();
            service.Property(x => x.Location).HasMaxLength(2000).IsRequired();
        });

        modelBuilder.Entity<Entities.ArtifactResolutionService>(service =>
        {
            service.ToTable("ServiceProviderArtifactResolutionServices");
            service.HasKey(x => x.Id);
            service.Property(x => x.Binding).HasMaxLength(2000).IsRequired();
            service.Property(x => x.Location).HasMaxLength(2000).IsRequired();
        });
        
        modelBuilder.Entity<Entities.SigningCertificate>(certs =>
        {
            certs.ToTable("ServiceProviderSignCertificates");
            certs.HasKey(x => x.Id);
            // No length limit is set, so the certificate bytes use the database provider's default
            // binary column type.
            certs.Property(x => x.Certificate).IsRequired();
        });
        
        modelBuilder.Entity<Entities.SamlClaimMap>(claimMap =>
        {
            claimMap.ToTable("ServiceProviderClaimMappings");
            claimMap.HasKey(x => x.Id);
            // Both claim types are required and capped at 250 characters. No uniqueness is
            // enforced, so one provider may hold duplicate mappings.
            claimMap.Property(x => x.NewClaimType).HasMaxLength(250).IsRequired();
            claimMap.Property(x => x.OriginalClaimType).HasMaxLength(250).IsRequired();
        });
    }
}
