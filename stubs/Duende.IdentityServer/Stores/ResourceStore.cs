// Stand-in for IdentityServer's resource store (identity resources only), its in-memory form and its extension.
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.Stores;

/// <summary>
/// Finds identity resources by scope name.
/// </summary>
public interface IResourceStore
{
    Task<IEnumerable<IdentityResource>> FindIdentityResourcesByScopeNameAsync(IEnumerable<string> scopeNames);
}

/// <summary>
/// Identity resources given at start-up.
/// </summary>
public class InMemoryResourcesStore : IResourceStore
{
    private readonly IEnumerable<IdentityResource> identityResources;

    public InMemoryResourcesStore(IEnumerable<IdentityResource> identityResources)
    {
        this.identityResources = identityResources ?? throw new ArgumentNullException(nameof(identityResources));
    }

    public Task<IEnumerable<IdentityResource>> FindIdentityResourcesByScopeNameAsync(IEnumerable<string> scopeNames)
    {
        ArgumentNullException.ThrowIfNull(scopeNames);
        var names = scopeNames.ToHashSet();
        return Task.FromResult(this.identityResources.Where(resource => names.Contains(resource.Name)).ToList().AsEnumerable());
    }
}

/// <summary>
/// Lookups over the resource store.
/// </summary>
public static class IResourceStoreExtensions
{
    /// <summary>
    /// The enabled identity resources among the named scopes.
    /// </summary>
    public static async Task<IEnumerable<IdentityResource>> FindEnabledIdentityResourcesByScopeAsync(this IResourceStore store, IEnumerable<string> scopeNames)
    {
        ArgumentNullException.ThrowIfNull(store);
        return (await store.FindIdentityResourcesByScopeNameAsync(scopeNames)).Where(resource => resource.Enabled).ToList();
    }
}
