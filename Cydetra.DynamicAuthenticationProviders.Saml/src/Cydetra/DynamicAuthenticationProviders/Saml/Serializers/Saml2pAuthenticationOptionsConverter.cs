/*
 * Lets Newtonsoft.Json write and read Saml2pAuthenticationOptions through the
 * Saml2pAuthenticationOptionsLite shape. WriteJson wraps the options in a lite copy and serializes
 * that. ReadJson deserializes a lite object and calls ToOptions, so unset values fall back to the
 * defaults of a new options instance.
 */
using Newtonsoft.Json;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities;
using System;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers
{
    public class Saml2pAuthenticationOptionsConverter : JsonConverter
    {
        /// <summary>
        /// Matches only the exact type, so subclasses of Saml2pAuthenticationOptions are not
        /// handled by this converter.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(Saml2pAuthenticationOptions) == objectType;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var conversion = new Saml2pAuthenticationOptionsLite(value as Saml2pAuthenticationOptions);

            serializer.Serialize(writer, conversion);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var saml2pAuthenticationOptionsLite = serializer.Deserialize<Saml2pAuthenticationOptionsLite>(reader);

            return saml2pAuthenticationOptionsLite.ToOptions();
        }
    }
}
