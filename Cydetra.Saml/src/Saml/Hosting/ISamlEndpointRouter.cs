using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Endpoints;

namespace Cydetra.Saml.Hosting;

/// <summary>
/// Finds the endpoint handler for a request, or null when the request is not for a SAML endpoint.
/// </summary>
public interface ISamlEndpointRouter
{
    ISamlEndpoint Find(HttpContext context);
}
