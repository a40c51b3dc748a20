/*
 * Supplies the current time in UTC through the date time service.
 */
namespace Cydetra.Saml.Services;

public class SamlDateTimeService : IDateTimeService
{
    public DateTimeOffset GetCurrentUtcDateTime()
    {
        return DateTimeOffset.UtcNow;
    }
}
