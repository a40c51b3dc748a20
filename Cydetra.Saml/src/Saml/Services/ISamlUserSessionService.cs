using System.Security.Claims;

namespace Cydetra.Saml.Services;

/// <summary>
/// The signed-in user and the service providers they signed in to during the session.
/// </summary>
public interface ISamlUserSessionService
{
    /// <summary>
    /// Null when nobody is signed in.
    /// </summary>
    Task<ClaimsPrincipal> GetUser();

    Task AddServiceProvider(string serviceProviderId);
}
