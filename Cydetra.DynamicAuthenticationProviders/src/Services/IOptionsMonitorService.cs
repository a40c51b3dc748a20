/*
 * Takes a batch of dynamic scheme definitions to load asynchronously. The cached scheme provider
 * receives one and passes it on to its base.
 */
using Cydetra.DynamicAuthenticationProviders.Stores;

namespace Cydetra.DynamicAuthenticationProviders.Services;

public interface IOptionsMonitorService
{
    Task LoadSchemes(IEnumerable<DynamicAuthenticationScheme> schemes);
}
