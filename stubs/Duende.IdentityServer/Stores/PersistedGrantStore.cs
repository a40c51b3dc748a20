// Stand-in for IdentityServer's persisted grant store and its in-memory form.
using System.Collections.Concurrent;
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.Stores;

/// <summary>
/// Keeps grants by key.
/// </summary>
public interface IPersistedGrantStore
{
    Task StoreAsync(PersistedGrant grant);

    Task<PersistedGrant> GetAsync(string key);

    Task RemoveAsync(string key);
}

/// <summary>
/// Grants kept in memory for the life of the host.
/// </summary>
public class InMemoryPersistedGrantStore : IPersistedGrantStore
{
    private readonly ConcurrentDictionary<string, PersistedGrant> grants = new();

    public Task StoreAsync(PersistedGrant grant)
    {
        ArgumentNullException.ThrowIfNull(grant);
        this.grants[grant.Key] = grant;
        return Task.CompletedTask;
    }

    public Task<PersistedGrant> GetAsync(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        return Task.FromResult(this.grants.TryGetValue(key, out var grant) ? grant : null);
    }

    public Task RemoveAsync(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        this.grants.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}
