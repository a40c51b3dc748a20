using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Where the identity provider's state between requests is kept.
/// </summary>
public interface ISamlPersistedGrantStore
{
    /// <summary>
    /// Null for an unknown key.
    /// </summary>
    Task<SamlPersistedGrant> Get(string key);

    Task Store(SamlPersistedGrant grant);

    Task Remove(string key);
}
