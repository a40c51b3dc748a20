/*
 * Settings for dynamic schemes: the map from handler types to options types and the Json.NET
 * settings. The settings leave out nulls, ignore reference loops and register
 * X509Certificate2Converter.
 */
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Serializers;

namespace Cydetra.DynamicAuthenticationProviders.Configuration;

public class DynamicAuthenticationSchemeOptions
{
    public AuthenticationHandlerMapper HandlerMap { get; set; } = new();

    public JsonSerializerSettings SerializerSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        Converters =
        {
            new X509Certificate2Converter(),
        },
    };

    public string? LicenseKey { get; set; }
    public string? Licensee { get; set; }
}
