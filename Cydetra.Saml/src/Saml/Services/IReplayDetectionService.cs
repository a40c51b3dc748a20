namespace Cydetra.Saml.Services;

/// <summary>
/// Detects messages whose ID has been seen before.
/// </summary>
public interface IReplayDetectionService
{
    Task<bool> IsReplayed(string messageId);
}
