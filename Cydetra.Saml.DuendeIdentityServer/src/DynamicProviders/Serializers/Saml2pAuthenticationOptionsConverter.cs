/*
 * Makes Newtonsoft.Json write Saml2pAuthenticationOptions as a Saml2pAuthenticationOptionsLite and
 * read it back by deserializing that type and calling its ToOptions.
 */
using Newtonsoft.Json;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;
using System;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers
{
    public class Saml2pAuthenticationOptionsConverter : JsonConverter
    {
        /// <summary>
        /// The type match is exact, so derived option types are not handled by this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
            => typeof(Saml2pAuthenticationOptions) == objectType;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value that is not a Saml2pAuthenticationOptions reaches the constructor as null.
            var toSerialize = new Saml2pAuthenticationOptionsLite(value as Saml2pAuthenticationOptions);

            serializer.Serialize(writer, toSerialize);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<Saml2pAuthenticationOptionsLite>(reader).ToOptions();
        }
    }
}
