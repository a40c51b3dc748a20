using Microsoft.Extensions.Caching.Distributed;

namespace Cydetra.Saml.Caching;

/// <summary>
/// Remembers the IDs of received messages in the distributed cache, so a replay is caught by any
/// instance that shares the cache.
/// </summary>
public class DistributedReplayCache : IReplayCache
{
    private const string KeyPrefix = "Cydetra.Saml.ReplayCache:";

    /// <summary>
    /// Longer than any message stays acceptable, so an ID is still known while a replay of it
    /// could pass the time checks.
    /// </summary>
    private static readonly TimeSpan Lifetime = TimeSpan.FromHours(24);

    private readonly IDistributedCache cache;

    public DistributedReplayCache(IDistributedCache cache)
    {
        this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    public async Task<bool> IsInCache(string messageId)
    {
        if (string.IsNullOrWhiteSpace(messageId))
        {
            throw new ArgumentNullException(nameof(messageId));
        }

        return await this.cache.GetAsync(KeyPrefix + messageId) != null;
    }

    public Task AddMessageId(string messageId)
    {
        if (string.IsNullOrWhiteSpace(messageId))
        {
            throw new ArgumentNullException(nameof(messageId));
        }

        return this.cache.SetAsync(KeyPrefix + messageId, new byte[] { 1 },
            new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = Lifetime });
    }
}
