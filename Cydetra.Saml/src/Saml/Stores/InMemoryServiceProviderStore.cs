using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Service providers from a list given at startup. Entity ids compare ordinally.
/// </summary>
public class InMemoryServiceProviderStore : IServiceProviderStore
{
    private readonly IEnumerable<ServiceProvider> serviceProviders;

    public InMemoryServiceProviderStore(IEnumerable<ServiceProvider> serviceProviders)
    {
        // The sequence is kept as given and enumerated on every call, so a lazy source runs again
        // each time.
        this.serviceProviders = serviceProviders ?? throw new ArgumentNullException(nameof(serviceProviders));
    }

    public Task<ServiceProvider> FindServiceProviderByEntityId(string entityId)
    {
        if (string.IsNullOrWhiteSpace(entityId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(entityId));

        // Matching is exact and case-sensitive. With duplicate entity ids, the first entry wins.
        return Task.FromResult(this.serviceProviders.FirstOrDefault(x => x.EntityId == entityId));
    }

    public Task<IEnumerable<ServiceProvider>> GetIdpInitiatedCompatibleSsoServiceProviders()
    {
        return Task.FromResult<IEnumerable<ServiceProvider>>(this.serviceProviders.Where(x => x.AllowIdpInitiatedSso).ToList());
    }

    public Task<IEnumerable<string>> GetAllEntityIds()
    {
        // ToList returns a snapshot of the ids at the time of the call.
        return Task.FromResult<IEnumerable<string>>(this.serviceProviders.Select(x => x.EntityId).ToList());
    }
}
