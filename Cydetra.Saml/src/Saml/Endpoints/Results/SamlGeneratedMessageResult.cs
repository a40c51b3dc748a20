using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Generators;

namespace Cydetra.Saml.Endpoints.Results;

/// <summary>
/// Sends a generated message to its destination: a redirect, an auto-post page or a SOAP body.
/// </summary>
public class SamlGeneratedMessageResult : ISamlEndpointResult
{
    public SamlGeneratedMessageResult(GeneratedMessage message, string destination)
    {
        this.Message = message ?? throw new ArgumentNullException(nameof(message));
        this.Destination = destination;
    }

    public GeneratedMessage Message { get; }

    public string Destination { get; }

    public Task Execute(HttpContext context)
    {
        return this.Message.SetResponse(context, this.Destination);
    }
}
