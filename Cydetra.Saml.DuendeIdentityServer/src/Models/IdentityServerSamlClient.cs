using Newtonsoft.Json;
using System;

namespace Cydetra.Saml.DuendeIdentityServer.Models
{
  /// <summary>
  /// SAML client built from an IdentityServer client, keeping the whole client as JSON so ToClient
  /// can rebuild it.
  /// </summary>
  public class IdentityServerSamlClient : Cydetra.Saml.Models.SamlClient
  {
    public IdentityServerSamlClient(Duende.IdentityServer.Models.Client client)
    {
      if (client == null)
      {
        throw new ArgumentNullException(nameof(client));
      }

      // place specifics client props on the primary abstract type
      // place raw client type into the generic RawClient field
      this.ClientId = client.ClientId;
      this.ClientName = client.ClientName;
      this.ProtocolType = client.ProtocolType;
      this.AllowedScopes = client.AllowedScopes;
      // Later changes to the source client are not reflected in RawClient.
      this.RawClient = JsonConvert.SerializeObject(client);
    }

    public override T ToClient<T>()
    {
      // just check and enforce we are trying to return what we mix-in
      if(typeof(T) != typeof(Duende.IdentityServer.Models.Client))
      {
        // Any other target type throws, since RawClient only holds an IdentityServer client.
        throw new InvalidOperationException($"Invalid requested type '{typeof(T)}'");
      }

      return base.ToClient<T>();
    }
  }
}
