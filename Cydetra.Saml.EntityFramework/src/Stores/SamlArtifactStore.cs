using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.EntityFramework.Mappers;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.EntityFramework.Stores;

/// <summary>
/// A Saml Artifact store implementation using Entity Framework
/// </summary>
public class SamlArtifactStore : ISamlArtifactStore
{
    private readonly ISamlArtifactDbContext context;
    private readonly ILogger<ISamlArtifactStore> logger;

    /// <summary>
    /// Constructs a new SamlArtifactStore instance
    /// <param name="context">The database context</param>
    /// <param name="logger">The logger</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// </summary>
    public SamlArtifactStore(ISamlArtifactDbContext context, ILogger<ISamlArtifactStore> logger)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Gets an artifact from the database
    /// </summary>
    /// <param name="artifact">The artifact</param>
    public async Task<SamlArtifactData?> Get(string artifact)
    {
        // Blank or null input is treated as a miss rather than an error, unlike Store which
        // throws.
        if (string.IsNullOrWhiteSpace(artifact))
        {
            return null;
        }
        // The artifact itself is never stored; rows are found by its SHA-256 hash, so Store, Get
        // and Remove must all derive the key the same way.
        var key = GenerateKey(artifact);
        var artifactData = await context.SamlArtifacts.FirstOrDefaultAsync(x => x.Key == key);
        var model = artifactData?.ToModel();
        logger.LogDebug("{key} found in database: {value}", key, model != null);
        return model;
    }

    /// <summary>
    /// Stores an Artifact in the database
    /// </summary>
    /// <param name="artifact">The artifact</param>
    /// <param name="artifactData">The artifact data</param>
    /// <exception cref="ArgumentNullException"></exception>
    public async Task Store(string artifact, SamlArtifactData artifactData)
    {
        if (artifactData == null)
        {
            throw new ArgumentNullException(nameof(artifactData));
        }
        if (string.IsNullOrWhiteSpace(artifact))
        {
            throw new ArgumentNullException(nameof(artifact));
        }
        var key = GenerateKey(artifact);
        var existing = await context.SamlArtifacts.FirstOrDefaultAsync(x => x.Key == key);
        // An existing row with the same key is left unchanged; the new data is discarded, so a
        // repeated Store never overwrites.
        if (existing == null)
        {
            logger.LogDebug($"Adding {key} to database");
            var data = artifactData.ToEntity();
            data.Key = key;
            await context.SamlArtifacts.AddAsync(data);
        }
        else
        {
            logger.LogDebug($"{key} already present in database");
        }

        // Save failures, such as a concurrent insert of the same key, are logged and passed on to
        // the caller, which must not hand out an artifact that was not persisted.
        try
        {
            await context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            logger.LogWarning("Failure adding {key} in database: {message}", key, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Removes an artifact from the database
    /// </summary>
    /// <param name="artifact">The artifact</param>
    public async Task Remove(string artifact)
    {
        if (string.IsNullOrWhiteSpace(artifact))
        {
            return;
        }
        var key = GenerateKey(artifact);
        var existing = await context.SamlArtifacts.FirstOrDefaultAsync(x => x.Key == key);
        if (existing != null)
        {
            logger.LogDebug("Removing {key} from database", key);
            context.SamlArtifacts.Remove(existing);
            // A failed delete only logs at information level; the row may remain until expiry.
            try
            {
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                logger.LogInformation("Failure removing {key} from database: {message}", key, ex.Message);
            }
        }
        else
        {
            logger.LogDebug($"No {key} found in database");
        }
    }

    /// <summary>
    /// Virtual and internal so tests can substitute the hashing; any change makes previously stored
    /// rows unreachable.
    /// </summary>
    internal virtual string GenerateKey(string artifact)
    {
        return artifact.CreateSha256Hash();
    }
}
