using System.Security.Claims;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.Saml.Services;

/// <summary>
/// Finds the NameID of the signed-in user and checks a requested NameID against it.
/// </summary>
public interface ISamlNameIdService
{
    bool IsCurrentUser(string currentSubjectId, string requestedSubjectId, IList<Claim> userClaims, string format = null);
    Task<Saml2NameIdentifier> GetCurrentUser(string authenticationScheme, string nameIdClaimType);
    Task<Saml2NameIdentifier> GetCurrentUser(ClaimsPrincipal principal, string nameIdClaimType);
}
