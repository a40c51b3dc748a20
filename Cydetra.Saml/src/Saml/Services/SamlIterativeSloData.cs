using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

/// <summary>
/// A logout in progress: the service providers still to be logged out one after another, and the
/// request to answer when they are done.
/// </summary>
public class SamlIterativeSloData
{
    /// <summary>
    /// The service provider whose LogoutRequest started the logout.
    /// </summary>
    public string RequestingServiceProviderId { get; set; }

    /// <summary>
    /// The service providers still to be logged out.
    /// </summary>
    public IEnumerable<string> ServiceProviderIds { get; set; } = new List<string>();

    public string SubjectId { get; set; }

    /// <summary>
    /// The ID of the LogoutRequest to answer.
    /// </summary>
    public string RequestId { get; set; }

    public string RelayState { get; set; }

    /// <summary>
    /// Where the answer to the LogoutRequest goes.
    /// </summary>
    public Service ResponseDestination { get; set; }
}
