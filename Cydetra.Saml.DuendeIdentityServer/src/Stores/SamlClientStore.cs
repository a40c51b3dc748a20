/*
 * Looks up SAML clients in IdentityServer's client store and wraps a found Duende client as an
 * IdentityServerSamlClient.
 */
using Duende.IdentityServer.Stores;
using Cydetra.Saml.DuendeIdentityServer.Models;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
  public class SamlClientStore : ISamlClientStore
  {
    private readonly IClientStore clientStore;

    public SamlClientStore(IClientStore clientStore)
    {
      this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
    }

    public async Task<SamlClient> FindClientById(string clientId)
    {
      // A null, empty or whitespace id throws ArgumentNullException, while a valid id with no
      // matching client returns null.
      if(string.IsNullOrWhiteSpace(clientId))
      {
        throw new ArgumentNullException(nameof(clientId));
      }

      var model = await this.clientStore.FindClientByIdAsync(clientId);
      if (model == null)
      {
        return null;
      }

      return new IdentityServerSamlClient(model);
    }
  }
}
