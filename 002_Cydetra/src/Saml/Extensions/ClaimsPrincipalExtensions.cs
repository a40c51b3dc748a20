using System.Security.Claims;

namespace Cydetra.Saml.Extensions;

public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// False for a null principal and for one whose identity is anonymous.
    /// </summary>
    public static bool IsAuthenticated(this ClaimsPrincipal principal)
    {
        return principal?.Identity?.IsAuthenticated == true;
    }
}
