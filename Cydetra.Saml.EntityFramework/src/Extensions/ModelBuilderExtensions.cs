using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.EntityFramework.Entities;

namespace Cydetra.Saml.EntityFramework.Extensions;

/// <summary>
/// Extension methods to configure Entity Framework <see cref="ModelBuilder"/>.
/// </summary>
public static class ModelBuilderExtensions
{
    /// <summary>
    /// Configures a <see cref="DbContexts.SamlArtifactDbContext"/>.
    /// </summary>
    /// <param name="modelBuilder">The model builder.</param>
    public static void ConfigureSamlArtifactDbContext(this ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<SamlArtifactData>(artifactData =>
        {
            artifactData.ToTable("SamlArtifacts");

            // Keys are hashes computed by the store, so the database must never generate them; 200
            // characters leaves room for the hash text.
            artifactData.Property(x => x.Key).HasMaxLength(200).ValueGeneratedNever();

            artifactData.HasKey(x => x.Key);

            artifactData.Property(x => x.EntityId)
                .HasMaxLength(200).IsRequired();
            artifactData.Property(x => x.MessageType)
                .HasMaxLength(50).IsRequired();
            artifactData.Property(x => x.CreationTime).IsRequired();
            artifactData.Property(x => x.Expiration).IsRequired();

            // Indexed so expired rows can be found by date without scanning the table.
            artifactData.HasIndex(x => x.Expiration);

            // Message must fit within 50000 characters; a longer message fails at save time and is
            // logged and passed on by Store.
            artifactData.Property(x => x.Message)
                .HasMaxLength(50000).IsRequired();
        });
    }
}
