using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// A SAML endpoint handler.
/// </summary>
public interface ISamlEndpoint
{
    Task<ISamlEndpointResult> Process(HttpContext context);
}
