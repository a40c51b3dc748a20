using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Source of the service provider (partner) settings the identity provider serves, looked up by
/// entity id.
/// </summary>
public interface IServiceProviderStore
{
    Task<ServiceProvider> FindServiceProviderByEntityId(string entityId);
    Task<IEnumerable<ServiceProvider>> GetIdpInitiatedCompatibleSsoServiceProviders();
    Task<IEnumerable<string>> GetAllEntityIds();
}
