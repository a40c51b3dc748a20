namespace Cydetra.Saml.Services;

/// <summary>
/// Builds the URL of the host's logout page for a recorded logout.
/// </summary>
public interface ISamlSignOutUrlGenerationService
{
    string CreateLogoutPageUrl(string logoutId);
}
