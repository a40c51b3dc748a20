/*
 * Keeps artifact data in a process-local concurrent dictionary keyed by the artifact string, so
 * entries are lost on restart and are not shared between processes. Get returns null for blank or
 * unknown keys, Store adds an entry only when the key is absent, and Remove deletes it. Every
 * method finishes synchronously and returns a completed task.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

public class SamlInMemoryArtifactStore : ISamlArtifactStore
{
    private readonly ConcurrentDictionary<string, SamlArtifactData> repository;
    private readonly ILogger<ISamlArtifactStore> logger;

    public SamlInMemoryArtifactStore(ILogger<ISamlArtifactStore> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        repository = new ConcurrentDictionary<string, SamlArtifactData>();
    }

    // This overload is only for testing, to simulate race conditions
    internal SamlInMemoryArtifactStore(ConcurrentDictionary<string, SamlArtifactData>? repository,
        ILogger<ISamlArtifactStore> logger)
    {
        // A null dictionary falls back to an empty one, while the logger must be given.
        this.repository = repository ?? new ConcurrentDictionary<string, SamlArtifactData>();
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<SamlArtifactData?> Get(string artifact)
    {
        if (string.IsNullOrWhiteSpace( artifact ))
        {
            return Task.FromResult<SamlArtifactData?>( null );
        }

        if (!repository.TryGetValue( artifact, out var data ))
        {
            return Task.FromResult<SamlArtifactData?>( null );
        }

        return Task.FromResult<SamlArtifactData?>( data );
    }

    public Task Store(string artifact, SamlArtifactData artifactData)
    {
        // This notice is logged on every call, before the arguments are checked.
        logger.LogInformation(
            "You are storing sensitive SAML artifact data in the in-memory version of the SAML artifact store. " +
            "If you are using Artifact binding in production, you will want to switch to a different store implementation." );

        if (artifactData == null)
        {
            throw new ArgumentNullException( nameof( artifactData ) );
        }

        if (string.IsNullOrWhiteSpace( artifact ))
        {
            throw new ArgumentNullException( nameof( artifact ) );
        }

        // Storing a key that already exists keeps the first data and does not throw.
        if (!repository.TryGetValue( artifact, out _ ))
        {
            repository[artifact] = artifactData;
        }

        return Task.CompletedTask;
    }

    public Task Remove(string artifact)
    {
        // Blank keys and unknown keys are ignored without error.
        if (!string.IsNullOrWhiteSpace( artifact ))
        {
            repository.TryRemove( artifact, out _ );
        }

        return Task.CompletedTask;
    }
}
