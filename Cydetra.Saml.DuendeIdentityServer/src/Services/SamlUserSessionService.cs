/*
 * Exposes IdentityServer's user session to the SAML code. It reads the signed-in user, records a
 * service provider id in the session's client list, and lists the session's service providers that
 * the service provider store knows.
 */
using Duende.IdentityServer.Services;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
  public class SamlUserSessionService : ISamlUserSessionService
  {
    private readonly IUserSession userSessionService;
    private readonly IServiceProviderStore serviceProviderStore;

    public SamlUserSessionService(
      IUserSession userSessionService,
      IServiceProviderStore serviceProviderStore
    )
    {
      this.userSessionService = userSessionService ?? throw new ArgumentNullException(nameof(userSessionService));
      this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
    }

    public Task<ClaimsPrincipal> GetUser()
    {
      return this.userSessionService.GetUserAsync();
    }

    public async Task AddServiceProvider(string serviceProviderId)
    {
      await this.userSessionService.AddClientIdAsync(serviceProviderId);
    }

    /// <summary>
    /// Session client ids are intersected with the entity ids known to the store, so other clients
    /// in the session are left out and duplicates are removed. For example, session clients a, b
    /// and c with known entity ids b, c and d give b and c.
    /// </summary>
    public async Task<IEnumerable<string>> GetServiceProviders()
    {
      var serviceProviders = await this.userSessionService.GetClientListAsync();
      var idpServiceProviders = await this.serviceProviderStore.GetAllEntityIds();

      return serviceProviders.Intersect(idpServiceProviders);
    }
  }
}
