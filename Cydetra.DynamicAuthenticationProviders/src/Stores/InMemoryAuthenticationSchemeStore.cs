/*
 * Keeps schemes in a thread-safe dictionary keyed by name for the life of the instance. Adding an
 * existing name is silently ignored, and the first scheme stays.
 */
using System.Collections.Concurrent;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

public class InMemoryAuthenticationSchemeStore : IAuthenticationSchemeStore
{
    private readonly ConcurrentDictionary<string, DynamicAuthenticationScheme> _providers = new ConcurrentDictionary<string, DynamicAuthenticationScheme>();

    public Task AddScheme(DynamicAuthenticationScheme scheme)
    {
        _providers.TryAdd(scheme.Name, scheme);
        return Task.CompletedTask;
    }

    public Task<DynamicAuthenticationScheme> GetScheme(string scheme)
    {
        _providers.TryGetValue(scheme, out var dynamicScheme);
        // An unknown name yields null.
        return Task.FromResult(dynamicScheme);
    }

    /// <summary>
    /// ConcurrentDictionary.Values returns a snapshot, so later additions do not appear in an
    /// already returned sequence.
    /// </summary>
    public Task<IEnumerable<DynamicAuthenticationScheme>> GetAllSchemes() => Task.FromResult(_providers.Values.AsEnumerable());
}
