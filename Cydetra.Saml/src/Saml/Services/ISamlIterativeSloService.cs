using Cydetra.Saml.Endpoints;

namespace Cydetra.Saml.Services;

/// <summary>
/// Logs the service providers of a session out one after another: each gets a LogoutRequest, and its
/// LogoutResponse brings the browser back for the next.
/// </summary>
public interface ISamlIterativeSloService
{
    /// <summary>
    /// The logout recorded under logoutId, with the service providers to log out: those of the
    /// session that are SAML service providers, less the one that asked.
    /// </summary>
    Task<SamlIterativeSloData> CreateSloData(string logoutId, string requestingServiceProviderId);

    Task RemoveNonSamlServiceProviders(SamlIterativeSloData request);

    /// <summary>
    /// Sends the LogoutRequest to the next service provider that has a logout endpoint, keeping the
    /// state under the request's ID; null when none is left.
    /// </summary>
    Task<ISamlEndpointResult> ProcessNext(SamlIterativeSloData data);
}
