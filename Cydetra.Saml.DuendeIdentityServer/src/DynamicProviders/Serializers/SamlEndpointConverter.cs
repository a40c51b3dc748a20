/*
 * Makes Newtonsoft.Json write SamlEndpoint as a SamlEndpointLite and read it back by deserializing
 * that type and calling ToEndpoint.
 */
using Newtonsoft.Json;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;
using System;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers
{
    public class SamlEndpointConverter : JsonConverter
    {
        /// <summary>
        /// The type match is exact, so subclasses of SamlEndpoint are not handled by this
        /// converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
            => typeof(SamlEndpoint) == objectType;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var toSerialize = new SamlEndpointLite(value as SamlEndpoint);

            serializer.Serialize(writer, toSerialize);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<SamlEndpointLite>(reader).ToEndpoint();
        }
    }
}
