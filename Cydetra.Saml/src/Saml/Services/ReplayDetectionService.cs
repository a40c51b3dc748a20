using Cydetra.Saml.Caching;

namespace Cydetra.Saml.Services;

public class ReplayDetectionService : IReplayDetectionService
{
    /// <summary>
    /// Shared by every instance, so the check and the add of one call finish before another call
    /// checks.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    private readonly IReplayCache cache;

    public ReplayDetectionService(IReplayCache cache)
    {
        this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    /// <inheritdoc />
    public async Task<bool> IsReplayed(string messageId)
    {
        if (string.IsNullOrWhiteSpace( messageId ))
        {
            throw new ArgumentException( "Value cannot be null or whitespace.", nameof( messageId ) );
        }

        // The check and the add are two separate awaits, so they run inside the gate; otherwise
        // concurrent calls with the same ID could both get false.
        await Gate.WaitAsync();
        try
        {
            if (await cache.IsInCache( messageId ))
            {
                return true; // assertion is replayed (because we've seen it before)
            }

            // message is not in cache (cache miss), so add it to cache
            await cache.AddMessageId( messageId );
            return false; // assertion is not replayed (we haven't seen it before)
        }
        finally
        {
            Gate.Release();
        }
    }
}
