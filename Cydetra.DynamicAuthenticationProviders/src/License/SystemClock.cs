/*
 * Gives the current UTC time truncated to whole seconds, by integer-dividing ticks by ticks per
 * second and multiplying back.
 */
using System;

namespace Cydetra.DynamicAuthenticationProviders.License
{
    internal class SystemClock : ISystemClock
    {
        public DateTimeOffset UtcNow => new DateTimeOffset(new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc));
    }
}
