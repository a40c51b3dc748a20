// Stand-in for IdentityServer's persisted grant: a keyed, typed blob with its client and lifetime.
namespace Duende.IdentityServer.Models;

/// <summary>
/// A grant kept in the persisted grant store.
/// </summary>
public class PersistedGrant
{
    public string Key { get; set; }

    public string Type { get; set; }

    public string ClientId { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime? Expiration { get; set; }

    public string Data { get; set; }
}
