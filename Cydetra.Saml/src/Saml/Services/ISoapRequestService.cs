using Cydetra.Saml.Generators;

namespace Cydetra.Saml.Services;

/// <summary>
/// Sends a SOAP message over the back channel and returns the response body.
/// </summary>
public interface ISoapRequestService
{
    Task<string> SendRequest(GeneratedSoapMessage message, HttpClient httpClient);
}
