/*
 * Base for a client record that keeps its JSON text in RawClient. ToClient deserializes that text
 * with Json.NET into whatever type the caller names. AllowedScopes starts as an empty HashSet, so
 * duplicate scopes added to it are dropped.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cydetra.Saml.Models
{
    public abstract class SamlClient
    {
        public string ClientId { get; protected set; }

        public string ClientName { get; protected set; }

        public string ProtocolType { get; protected set; }

        public string RawClient { get; protected set; }

        public virtual T ToClient<T>()
        {
            return JsonConvert.DeserializeObject<T>(RawClient);
        }

        public ICollection<string> AllowedScopes { get; protected set; } = new HashSet<string>();
    }
}
