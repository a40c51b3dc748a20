// Stand-in for IdentityServer's store of dynamic identity providers.
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.Stores;

/// <summary>
/// Finds stored identity providers by scheme.
/// </summary>
public interface IIdentityProviderStore
{
    Task<IEnumerable<IdentityProviderName>> GetAllSchemeNamesAsync();

    Task<IdentityProvider> GetBySchemeAsync(string scheme);
}
