/*
 * Supplies the IdentityServer-specific step of iterative SAML single logout. The base service runs
 * the logout sequence using the path, endpoint, request generator, grant, logout message and
 * service provider dependencies. This subclass filters the list of service providers to log out
 * down to SAML clients, using the client store to look up each id's protocol type.
 */
using Duende.IdentityServer.Stores;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
  public class SamlIterativeSloService : SamlBaseIterativeSloService
  {
    private readonly IClientStore clientStore;

    public SamlIterativeSloService(
      IClientStore clientStore,
      ISamlPathConfiguration pathConfiguration,
      ISamlEndpointService endpointService,
      ISamlSloRequestGenerator requestGenerator,
      ISamlPersistedGrantService persistedGrantService,
      ISamlIdentityServerLogoutMessageStore logoutMessageStore,
      IServiceProviderStore serviceProviderStore,
      ILogger<ISamlIterativeSloService> logger
    ) : base(
      pathConfiguration,
      endpointService,
      requestGenerator,
      persistedGrantService,
      logoutMessageStore,
      serviceProviderStore,
      logger)
    {
      this.clientStore = clientStore;
    }

    /// <summary>
    /// At the time of perform iterative logout in sso endpoint,
    /// it should remove any sp entity ids that are not saml sp.
    /// </summary>
    public async override Task RemoveNonSamlServiceProviders(SamlIterativeSloData request)
    {
      if(request == null)
      {
        throw new ArgumentNullException(nameof(request));
      }

      // Ids are checked one at a time in their original order, each with its own awaited client
      // store lookup, so the kept list preserves that order. An id with no client, or with a
      // client of another protocol, is dropped. For example, for ids a, b and c where only b's
      // client has protocol type saml2p, the list becomes just b.
      var samlSpClientIds = new List<string>();
      foreach (var clientId in request.ServiceProviderIds)
      {
        var samlSpClient = await this.clientStore.FindClientByIdAsync(clientId);
        if (samlSpClient?.ProtocolType == "saml2p")
        {
          samlSpClientIds.Add(clientId);
        }
      }

      // The request object is changed in place, so callers see the filtered list on the same
      // instance they passed in.
      request.ServiceProviderIds = samlSpClientIds;
    }
  }
}
