using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Records a logout with the host, so its logout page knows who asked and which clients share the session.
/// </summary>
public interface ISamlIdentityServerLogoutMessageStore
{
    Task<SamlLogoutMessageStoreResult> Store(SamlClient client, ClaimsPrincipal user);

    /// <summary>
    /// Null for an unknown or expired id.
    /// </summary>
    Task<SamlLogoutMessage> Get(string logoutId);
}
