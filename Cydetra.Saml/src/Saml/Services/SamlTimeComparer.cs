/*
 * Decides whether a timestamp lies beyond the current UTC time from IDateTimeService by more than
 * a tolerance in seconds, 10 by default. ToUniversalTime treats a value of unspecified kind as
 * local time.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Cydetra.Saml.Services;

public class SamlTimeComparer : ISamlTimeComparer
{
    private readonly IDateTimeService dateTimeService;
    private readonly ILogger<ISamlTimeComparer> logger;

    public SamlTimeComparer(IDateTimeService dateTimeService, ILogger<ISamlTimeComparer> logger)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public bool IsPast(DateTime value, int tolerance = 10)
    {
        logger.LogInformation($"Checking if {value.ToUniversalTime():G} is less than current time of {dateTimeService.GetCurrentUtcDateTime():G}. " +
            $"Allowing values {tolerance} seconds in the past to continue.");

        // With now 12:00:00 and tolerance 10, a value of 11:59:52 gives 8s and is not past;
        // 11:59:49 gives 11s and is past. Exactly 10s counts as not past.
        var secondsDifference = dateTimeService.GetCurrentUtcDateTime() - value.ToUniversalTime();
        if (secondsDifference <= TimeSpan.FromSeconds(tolerance))
        {
            return false;
        }

        return true;
    }

    public bool IsFuture(DateTime value, int tolerance = 10)
    {
        logger.LogInformation($"Checking if {value.ToUniversalTime():G} is greater than current time of {dateTimeService.GetCurrentUtcDateTime():G}. " +
            $"Allowing values {tolerance} seconds in the future to continue.");

        // With now 12:00:00 and tolerance 10, a value of 12:00:11 gives 11s and is future, while
        // exactly 10s is not.
        var secondsDifference = value.ToUniversalTime() - dateTimeService.GetCurrentUtcDateTime();

        if (TimeSpan.FromSeconds(tolerance) < secondsDifference)
        {
            return true;
        }

        return false;
    }
}
