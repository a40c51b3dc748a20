/*
 * Lets Newtonsoft.Json read and write OpenIdConnectOptions through OpenIdConnectOptionsLite.
 * Writing serializes a Lite built from the options. Reading deserializes a Lite and returns the
 * result of its ToOptions.
 */
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

namespace Cydetra.DynamicAuthenticationProviders.Serializers;

public class OpenIdConnectOptionsConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => typeof(OpenIdConnectOptions) == objectType;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
        serializer.Serialize(writer, new OpenIdConnectOptionsLite(value as OpenIdConnectOptions));

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
        serializer.Deserialize<OpenIdConnectOptionsLite>(reader).ToOptions();
}
