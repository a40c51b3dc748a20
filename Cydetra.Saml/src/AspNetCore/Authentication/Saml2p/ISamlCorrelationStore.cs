using Microsoft.AspNetCore.Http;

namespace Cydetra.AspNetCore.Authentication.Saml2p;

/// <summary>
/// Keeps the correlation data of an outstanding request between the request and its response.
/// </summary>
public interface ISamlCorrelationStore
{
    Task Add(HttpResponse response, SamlRequestCorrelationMessage requestCorrelationMessage, Saml2pAuthenticationOptions options);
    Task<SamlRequestCorrelationMessage> Get(HttpRequest request, Saml2pAuthenticationOptions options);
    Task Remove(HttpResponse response, Saml2pAuthenticationOptions options);
}
