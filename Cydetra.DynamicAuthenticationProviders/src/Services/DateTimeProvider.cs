/*
 * Supplies the current UTC time, read fresh on each access.
 */
namespace Cydetra.DynamicAuthenticationProviders.Services;

public class DateTimeProvider : IDateTimeProvider
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
