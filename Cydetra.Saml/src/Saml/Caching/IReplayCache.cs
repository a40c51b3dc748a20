namespace Cydetra.Saml.Caching;

/// <summary>
/// Keeps the IDs of received messages for replay detection.
/// </summary>
public interface IReplayCache
{
    Task<bool> IsInCache(string messageId);
    Task AddMessageId(string messageId);
}
