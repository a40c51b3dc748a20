using Microsoft.AspNetCore.WebUtilities;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.Services;

/// <summary>
/// The host's logout URL, with the logout id in the host's logout id parameter when there is one.
/// </summary>
public class SamlSignOutUrlGenerationService : ISamlSignOutUrlGenerationService
{
    private readonly SamlHostUserInteractionOptions userInteraction;

    public SamlSignOutUrlGenerationService(SamlHostUserInteractionOptions userInteraction)
    {
        this.userInteraction = userInteraction ?? throw new ArgumentNullException(nameof(userInteraction));
    }

    public string CreateLogoutPageUrl(string logoutId)
    {
        if (string.IsNullOrWhiteSpace(this.userInteraction.LogoutUrl))
        {
            throw new InvalidOperationException("The host has no logout page");
        }

        return string.IsNullOrWhiteSpace(logoutId)
            ? this.userInteraction.LogoutUrl
            : QueryHelpers.AddQueryString(this.userInteraction.LogoutUrl, this.userInteraction.LogoutIdParameter, logoutId);
    }
}
