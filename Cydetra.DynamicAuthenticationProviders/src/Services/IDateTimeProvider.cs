/*
 * Supplies the current UTC time. InMemoryAuthenticationSchemeCache reads it to decide when its
 * cache has expired.
 */
namespace Cydetra.DynamicAuthenticationProviders.Services;

public interface IDateTimeProvider
{
    DateTimeOffset UtcNow { get; }
}
