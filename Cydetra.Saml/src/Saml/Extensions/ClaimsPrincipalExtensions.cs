using System.Security.Claims;

namespace Cydetra.Saml.Extensions;

/// <summary>
/// Checks on the user a request carries.
/// </summary>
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
