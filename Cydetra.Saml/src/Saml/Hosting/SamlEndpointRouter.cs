using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Endpoints;

namespace Cydetra.Saml.Hosting;

/// <summary>
/// Maps request paths to endpoint names and endpoint names to handlers. Paths compare without regard
/// to case; when several handlers are registered for one name, the last one serves it.
/// </summary>
public class SamlEndpointRouter : ISamlEndpointRouter
{
    private readonly Dictionary<string, SamlEndpointName> pathToName;
    private readonly Dictionary<SamlEndpointName, SamlEndpointMapping> mappings;
    private readonly ILogger<SamlEndpointRouter> logger;

    public SamlEndpointRouter(Dictionary<string, SamlEndpointName> pathToName, IEnumerable<SamlEndpointMapping> mappings, ILogger<SamlEndpointRouter> logger)
    {
        if (pathToName == null) throw new ArgumentNullException(nameof(pathToName));
        if (mappings == null) throw new ArgumentNullException(nameof(mappings));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Copied with a case-insensitive comparer, so "/SAML/SSO" finds "/saml/sso". Two source
        // keys that differ only by case make this constructor throw.
        this.pathToName = new Dictionary<string, SamlEndpointName>(pathToName, StringComparer.OrdinalIgnoreCase);
        this.mappings = new Dictionary<SamlEndpointName, SamlEndpointMapping>();
        foreach (var mapping in mappings)
        {
            // Assigning by indexer lets a later mapping for the same name replace an earlier one
            // instead of throwing.
            this.mappings[mapping.Name] = mapping;
        }
    }

    public ISamlEndpoint Find(HttpContext context)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        // Trailing slashes are dropped, so "/saml/sso/" matches "/saml/sso". A bare "/" becomes
        // empty and never matches.
        var path = context.Request.Path.Value?.TrimEnd('/');
        if (string.IsNullOrEmpty(path) || !this.pathToName.TryGetValue(path, out var name))
        {
            return null;
        }

        if (!this.mappings.TryGetValue(name, out var mapping))
        {
            this.logger.LogWarning("No handler is registered for the SAML endpoint {Endpoint}", name);
            return null;
        }

        this.logger.LogDebug("Request path {Path} matched the SAML endpoint {Endpoint}, handled by {Handler}", path, name, mapping.HandlerType.FullName);
        // The handler is resolved from the request's services on each call. This throws if the
        // handler type is not registered.
        return (ISamlEndpoint)context.RequestServices.GetRequiredService(mapping.HandlerType);
    }
}
