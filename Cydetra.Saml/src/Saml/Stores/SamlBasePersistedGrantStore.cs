using Newtonsoft.Json;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Base of grant stores that keep the whole grant as one JSON text in the host's own store.
/// </summary>
public abstract class SamlBasePersistedGrantStore : ISamlPersistedGrantStore
{
    public abstract Task<SamlPersistedGrant> Get(string key);

    public abstract Task Store(SamlPersistedGrant grant);

    public abstract Task Remove(string key);

    protected string Serialize(SamlPersistedGrant grant)
    {
        if (grant == null) throw new ArgumentNullException(nameof(grant));

        return JsonConvert.SerializeObject(grant);
    }

    /// <summary>
    /// Null or blank data (a missing grant) gives null.
    /// </summary>
    protected SamlPersistedGrant Deserialize(string data)
    {
        return string.IsNullOrWhiteSpace(data) ? null : JsonConvert.DeserializeObject<SamlPersistedGrant>(data);
    }
}
