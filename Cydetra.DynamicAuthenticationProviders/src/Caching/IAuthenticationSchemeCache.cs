using Microsoft.AspNetCore.Authentication;

namespace Cydetra.DynamicAuthenticationProviders.Caching;

public interface IAuthenticationSchemeCache
{
    /// <summary>
    /// Gets all the schemes.
    /// </summary>
    Task<IEnumerable<AuthenticationScheme>> GetAll();

    /// <summary>
    /// Discards cached schemes so the next read goes back to the source.
    /// </summary>
    Task Clear();
}
