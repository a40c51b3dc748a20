using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// The host's client record of a service provider (its id is the service provider's entity id).
/// </summary>
public interface ISamlClientStore
{
    /// <summary>
    /// Null when the host knows no such client.
    /// </summary>
    Task<SamlClient> FindClientById(string clientId);
}
