using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// What an endpoint answers, written to the HTTP response.
/// </summary>
public interface ISamlEndpointResult
{
    Task Execute(HttpContext context);
}
