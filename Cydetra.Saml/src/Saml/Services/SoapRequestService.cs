/*
 * Posts a prepared SOAP envelope to the destination of its contained message using the caller's
 * HttpClient and returns the response body as a string. It returns null instead of throwing when
 * the status is not a success or the response is not text/xml, while network errors from SendAsync
 * propagate. The client belongs to the caller and is not disposed here.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Generators;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services;

public class SoapRequestService : ISoapRequestService
{
    private readonly ILogger<ISoapRequestService> logger;

    public SoapRequestService(ILogger<ISoapRequestService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<string> SendRequest(GeneratedSoapMessage message, HttpClient httpClient)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        if (httpClient == null)
        {
            throw new ArgumentNullException(nameof(httpClient));
        }

        var content = new StringContent(message.SoapMessage, Encoding.UTF8, "text/xml");

        var request = new HttpRequestMessage(HttpMethod.Post, message.Message.Destination)
        {
            Content = content,
        };

        request.Headers.Add("SOAPAction", "http://www.oasis-open.org/committees/security");
        // HttpRequestMessage keeps its own default version, and SendAsync does not apply the
        // client's DefaultRequestVersion, so the version is copied over explicitly.
        request.Version = httpClient.DefaultRequestVersion;

        logger.LogDebug($"Sending SOAP artifact request to '{message.Message.Destination}'\n'{message.SoapMessage}'");
        var response = await httpClient.SendAsync(request);

        // Callers must handle null, which stands for every rejected response.
        if (!response.IsSuccessStatusCode)
        {
            logger.LogDebug($"Artifact Resolve failed. Status Code: {(int)response.StatusCode}.");

            return null;
        }

        // MediaType excludes parameters, so "text/xml; charset=utf-8" passes and the comparison
        // ignores case; other types such as application/soap+xml return null.
        var mediaType = response.Content.Headers.ContentType?.MediaType;
        if (string.IsNullOrEmpty(mediaType))
        {
            logger.LogDebug($"Unexpected Artifact Resolve format. Status Code: {(int)response.StatusCode}. Content-Type header is missing.");

            return null;
        }
        else if (!string.Equals(mediaType, "text/xml", StringComparison.OrdinalIgnoreCase))
        {
            logger.LogDebug($"Unexpected Artifact Resolve format. Status Code: {(int)response.StatusCode}. Content-Type {response.Content.Headers.ContentType}.");

            return null;
        }

        // ReadAsStringAsync decodes the body with the charset from the Content-Type header when
        // one is given.
        var responseString = await response.Content.ReadAsStringAsync();

        logger.LogDebug($"Received SOAP artifact response from '{message.Message.Destination}'\n'{responseString}'");

        return responseString;
    }
}
