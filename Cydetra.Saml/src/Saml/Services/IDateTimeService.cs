namespace Cydetra.Saml.Services;

/// <summary>
/// Gives the current time, so that callers can be tested with a fixed clock.
/// </summary>
public interface IDateTimeService
{
    DateTimeOffset GetCurrentUtcDateTime();
}
