using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

/// <summary>
/// The claims a service provider receives about a user.
/// </summary>
public interface ISamlClaimsService
{
    Task<IList<Claim>> GetClaims(ClaimsPrincipal subject, SamlClient client, ServiceProvider serviceProvider);
}
