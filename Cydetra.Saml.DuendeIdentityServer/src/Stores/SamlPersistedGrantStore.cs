/*
 * Keeps SAML persisted grants in IdentityServer's persisted grant store. Store maps the grant's
 * key, type, entity id and times onto a PersistedGrant and puts the whole SAML grant, serialized
 * by the base class, in Data. Get reads the grant by key and deserializes Data back into a SAML
 * grant.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
  public class SamlPersistedGrantStore : SamlBasePersistedGrantStore
  {
    private readonly IPersistedGrantStore persistedGrantStore;

    public SamlPersistedGrantStore(IPersistedGrantStore persistedGrantStore)
    {
      this.persistedGrantStore = persistedGrantStore ?? throw new ArgumentNullException(nameof(persistedGrantStore));
    }

    public override async Task<SamlPersistedGrant> Get(string key)
    {
      var grant = await this.persistedGrantStore.GetAsync(key);
      // A missing grant passes null data to Deserialize, so what an unknown key returns depends on
      // the base class.
      return this.Deserialize(grant?.Data);
    }

    public override async Task Store(SamlPersistedGrant grant)
    {
      if (grant == null)
      {
        throw new ArgumentNullException(nameof(grant));
      }

      // The service provider's entity id goes into ClientId, and Data holds a serialized copy of
      // the full grant, including the fields also set here.
      var model = new PersistedGrant()
      {
        Key = grant.Key,
        Type = grant.Type,
        ClientId = grant.EntityId,
        CreationTime = grant.CreationTime,
        Expiration = grant.Expiration,
        Data = this.Serialize(grant)
      };

      await this.persistedGrantStore.StoreAsync(model);
    }

    public override async Task Remove(string key)
    {
      await this.persistedGrantStore.RemoveAsync(key);
    }
  }
}
