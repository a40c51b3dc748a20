/*
 * Holds the result of a scheme-loading delegate and reloads it once a configured duration has
 * passed or after Clear. GetAll checks the timestamp under a lock. When the cache is stale, GetAll
 * swaps in a new Lazy that wraps a fresh load, so concurrent callers share one pending load task
 * and don't each start their own. Clear resets the timestamp, which makes the next GetAll replace
 * the cache again.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Services;

namespace Cydetra.DynamicAuthenticationProviders.Caching;

/// <summary>
/// A thread-safe, in-memory cache for the authentication providers that provides a method to refresh the underlying 
/// authentication provider(s).
/// </summary>
public class InMemoryAuthenticationSchemeCache : IAuthenticationSchemeCache
{
    private readonly Func<Task<IEnumerable<AuthenticationScheme>>> loadSchemes;
    private readonly IOptionsMonitor<CachingOptions> optionsMonitor;
    private readonly IDateTimeProvider clock;
    private readonly object cacheLock = new();
    /// <summary>
    /// This field starts out unassigned, but the first GetAll always assigns it before reading,
    /// because lastUpdated starts as null.
    /// </summary>
    private Lazy<Task<IEnumerable<AuthenticationScheme>>> cache;
    internal DateTimeOffset? lastUpdated;

    public InMemoryAuthenticationSchemeCache(
        Func<Task<IEnumerable<AuthenticationScheme>>> loadSchemes,
        IOptionsMonitor<CachingOptions> optionsMonitor,
        IDateTimeProvider clock)
    {
        this.loadSchemes = loadSchemes ?? throw new ArgumentNullException(nameof(loadSchemes));
        this.optionsMonitor = optionsMonitor ?? throw new ArgumentNullException(nameof(optionsMonitor));
        this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
    }

    public Task<IEnumerable<AuthenticationScheme>> GetAll()
    {
        var cachingOptions = optionsMonitor.CurrentValue ?? throw new ArgumentNullException(nameof(optionsMonitor));

        lock (cacheLock)
        {
            // Example: with the default six-hour duration and lastUpdated at 10:00, a call at
            // 15:59 reuses the cache, and a call at 16:01 starts a new load and moves lastUpdated
            // to 16:01.
            if (!lastUpdated.HasValue || lastUpdated.Value.Add(cachingOptions.CacheDuration) < clock.UtcNow)
            {
                cache = new Lazy<Task<IEnumerable<AuthenticationScheme>>>(
                    async () => (await loadSchemes()).ToList());
                lastUpdated = clock.UtcNow;
            }
        }

        // This read happens outside the lock. The default thread-safe Lazy runs the loader once
        // per instance, and the task it returns, faulted or not, is handed to every caller until
        // expiry or Clear replaces it.
        return cache.Value;
    }

    public Task Clear()
    {
        lock (cacheLock)
        {
            cache = new Lazy<Task<IEnumerable<AuthenticationScheme>>>(async () => (await loadSchemes()).ToList());
            // A null timestamp makes the next GetAll treat the cache as expired whatever the
            // configured duration.
            lastUpdated = null;
        }

        return Task.CompletedTask;
    }
}
