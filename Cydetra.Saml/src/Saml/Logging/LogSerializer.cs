/*
 * Serializes any object to indented JSON for log output, using one settings instance built once in
 * the static constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cydetra.Saml.Logging;

internal static class LogSerializer
{
    private static readonly JsonSerializerSettings JsonSettings;

    static LogSerializer()
    {
        // Null properties are omitted, enums are written as names, and dates use ISO 8601.
        JsonSettings = new JsonSerializerSettings();
        JsonSettings.NullValueHandling = NullValueHandling.Ignore;
        JsonSettings.DateFormatHandling = DateFormatHandling.IsoDateFormat;
        JsonSettings.Formatting = Formatting.Indented;
        JsonSettings.Converters.Add(new StringEnumConverter());
    }

    public static string Serialize(object logObject)
    {
        return JsonConvert.SerializeObject(logObject, JsonSettings);
    }
}
