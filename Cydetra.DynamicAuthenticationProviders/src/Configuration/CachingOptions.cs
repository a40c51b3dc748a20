namespace Cydetra.DynamicAuthenticationProviders.Configuration;

/// <summary>
/// Controls how long loaded schemes stay cached before the store is read again.
/// </summary>
public class CachingOptions
{
    /// <summary>
    /// Defines the maximum duration for which the authentication schemes are cached.
    /// This setting helps in balancing between performance and the need for up-to-date configuration.
    /// </summary>
    public TimeSpan CacheDuration { get; set; } = TimeSpan.FromHours(6);
}
