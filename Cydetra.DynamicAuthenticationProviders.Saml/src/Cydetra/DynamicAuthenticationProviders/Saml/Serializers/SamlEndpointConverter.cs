/*
 * Lets Newtonsoft.Json write and read SamlEndpoint values through SamlEndpointLite. WriteJson
 * serializes the endpoint's original URI string and binding type, and ReadJson deserializes those
 * two fields and rebuilds the endpoint with ToEndpoint.
 */
using Newtonsoft.Json;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities;
using System;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers
{
    public class SamlEndpointConverter : JsonConverter
    {
        /// <summary>
        /// Matches only the exact SamlEndpoint type, not derived types.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(SamlEndpoint) == objectType;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var conversion = new SamlEndpointLite(value as SamlEndpoint);

            serializer.Serialize(writer, conversion);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var samlEndpointLite = serializer.Deserialize<SamlEndpointLite>(reader);

            return samlEndpointLite.ToEndpoint();
        }
    }
}
