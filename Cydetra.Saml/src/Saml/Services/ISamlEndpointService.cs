using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

/// <summary>
/// Chooses a partner endpoint (ACS, SLO or ARS) from a list of services.
/// </summary>
public interface ISamlEndpointService
{
    Service GetSloEndpoint(IList<Service> endpoints);
    Service GetArsEndpoint(IList<Service> endpoints, int index);
    Service GetAcsEndpoint(IList<Service> endpoints, Uri assertionConsumerServiceUrl = null, string protocolBinding = null, int? assertionConsumerServiceIndex = null);
}
