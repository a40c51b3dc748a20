/*
 * Answers scheme queries from an IAuthenticationSchemeCache in place of the base provider's
 * lookups. Each overridden query first awaits the cache's full scheme list and then filters it in
 * memory. Name lookups and request-handler lists therefore show exactly what the cache holds at
 * that moment, so how fresh they are depends on the cache's expiry.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Services;
using Cydetra.DynamicAuthenticationProviders.Stores;

namespace Cydetra.DynamicAuthenticationProviders.Caching;

public class CachedDynamicAuthenticationSchemeProvider : DynamicAuthenticationSchemeProvider
{
    private readonly IAuthenticationSchemeCache cache;

    public CachedDynamicAuthenticationSchemeProvider(IOptions<AuthenticationOptions> options,
        IOptions<DynamicAuthenticationSchemeOptions> dynamicAuthOptions, IAuthenticationSchemeStore dynamicSchemes,
        IOptionsMonitorService optionsMonitorUpdater, IAuthenticationSchemeCache cache) : base(options, dynamicAuthOptions,
        dynamicSchemes, optionsMonitorUpdater)
    {
        // Every overridden query reads from this cache, so a null cache is rejected here, at
        // construction, and not on the first lookup.
        this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    public override Task<IEnumerable<AuthenticationScheme>> GetAllSchemesAsync()
    {
        return cache.GetAll();
    }

    public override async Task<AuthenticationScheme?> GetSchemeAsync(string name)
    {
        var schemes = await cache.GetAll();

        foreach (var scheme in schemes)
        {
            // The comparison uses string ==, which is ordinal and case-sensitive, and the first
            // match is returned. Example: looking up "oidc" when the cache holds only "OIDC" falls
            // through and returns null.
            if (scheme.Name == name)
            {
                return scheme;
            }
        }

        return null;
    }

    public override async Task<IEnumerable<AuthenticationScheme>> GetRequestHandlerSchemesAsync()
    {
        var schemes = await cache.GetAll();

        // ToList materialises the filter, so callers get a fixed list and not a deferred query
        // over the cached sequence.
        return schemes.Where(IsAuthenticationRequestHandler).ToList();
    }

    private static bool IsAuthenticationRequestHandler(AuthenticationScheme scheme)
    {
        return typeof(IAuthenticationRequestHandler).IsAssignableFrom(scheme.HandlerType);
    }
}
