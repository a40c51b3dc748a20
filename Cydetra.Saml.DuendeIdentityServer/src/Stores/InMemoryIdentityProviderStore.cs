/*
 * Serves identity provider records from the collection given at construction, for IdentityServer's
 * dynamic provider lookup. The collection is enumerated again on every call, so a lazy sequence is
 * re-evaluated each time.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
  [Obsolete("Use Duende.IdentityServer.Hosting.DynamicProviders.InMemoryIdentityProviderStore instead")]
  public class InMemoryIdentityProviderStore : IIdentityProviderStore
  {
    private readonly IEnumerable<IdentityProvider> providers;

    public InMemoryIdentityProviderStore(IEnumerable<IdentityProvider> providers)
    {
      this.providers = providers ?? throw new ArgumentNullException(nameof(providers));
    }

    /// <summary>
    /// Scheme names come from every provider, enabled or not; the Enabled flag is copied so the
    /// caller can check it.
    /// </summary>
    public Task<IEnumerable<IdentityProviderName>> GetAllSchemeNamesAsync()
    {
      return Task.FromResult(providers.Select(x => new IdentityProviderName()
      {
        DisplayName = x.DisplayName,
        Enabled = x.Enabled,
        Scheme = x.Scheme,
      }));
    }

    public Task<IdentityProvider> GetBySchemeAsync(string scheme)
    {
      if(string.IsNullOrWhiteSpace(scheme))
      {
        return Task.FromResult((IdentityProvider)null);
      }

      // If several providers share a scheme, the first one is returned. The comparison is exact
      // and case-sensitive, and an unknown scheme gives null.
      return Task.FromResult(providers.FirstOrDefault(x => x.Scheme == scheme));
    }
  }
}
