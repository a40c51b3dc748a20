namespace Cydetra.DynamicAuthenticationProviders.License;

/// <summary>
/// Represents the system clock
/// </summary>
internal interface ISystemClock
{
    /// <summary>
    /// Abstraction over the current time so licence checks can be tested.
    /// </summary>
    DateTimeOffset UtcNow { get; }
}
