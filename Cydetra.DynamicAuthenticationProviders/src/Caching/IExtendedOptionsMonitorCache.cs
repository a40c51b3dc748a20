using Microsoft.Extensions.Options;

namespace Cydetra.DynamicAuthenticationProviders.Caching;

/// <summary>
/// This interface exists because the <see cref="IOptionsMonitorCache{TOptions}"/> doesn't expose an AddOrUpdate function
/// </summary>
public interface IExtendedOptionsMonitorCache<TOptions> : IOptionsMonitorCache<TOptions> where TOptions : class
{
    /// <summary>
    /// Inserts or replaces the named options in one step, unlike TryAdd which refuses existing
    /// names.
    /// </summary>
    void AddOrUpdate(string name, TOptions options);
}
