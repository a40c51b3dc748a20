/*
 * Reads scheme definitions from the JSON file at JsonStoreOptions.Path on every call. The file is
 * not cached; only the base class keeps parsed options. The file must hold a top-level array of
 * objects with Name, DisplayName, HandlerType and Options. Each entry is checked, its handler type
 * is resolved by name, and it is passed to Map. A bad entry is logged and skipped, so one broken
 * scheme does not hide the others. Adding schemes throws.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Exceptions;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

public class JsonAuthenticationSchemeStore : BaseAuthenticationSchemeStore
{
    private readonly JsonStoreOptions jsonOptions;
    private readonly ILogger<JsonAuthenticationSchemeStore> logger;

    public JsonAuthenticationSchemeStore(
        IOptions<DynamicAuthenticationSchemeOptions> options,
        IOptions<JsonStoreOptions> jsonOptions,
        ILogger<JsonAuthenticationSchemeStore> logger) : base(options)
    {
        this.jsonOptions = jsonOptions?.Value ?? throw new ArgumentNullException(nameof(jsonOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public override Task AddScheme(DynamicAuthenticationScheme scheme)
    {
        throw new NotSupportedException("Adding schemes is not supported by the JSON scheme store.");
    }

    public override async Task<DynamicAuthenticationScheme> GetScheme(string scheme)
    {
        if (scheme is null)
        {
            return null;
        }

        // Each lookup reads and maps the whole file, then matches the name with case-sensitive
        // ordinal equality.
        return (await GetAllSchemes()).FirstOrDefault(x => x.Name == scheme);
    }

    public override async Task<IEnumerable<DynamicAuthenticationScheme>> GetAllSchemes()
    {
        // A missing file gives an empty list. A file whose top level is not an array throws from
        // LoadAsync, and that is not caught per entry.
        var jArray = await LoadSchemeJson(jsonOptions.Path);
        if (jArray is null)
        {
            return new List<DynamicAuthenticationScheme>();
        }

        var schemes = new List<DynamicAuthenticationScheme>();
        // Array elements that are not objects are skipped without a log entry.
        foreach (var jToken in jArray.Children<JObject>())
        {
            // Declared outside the try so the log can name the scheme when a later field fails. It
            // stays null when Name itself is missing.
            string schemeName = null;
            try
            {
                var name = jToken["Name"]?.Value<string>()
                                ?? throw new JsonAuthenticationSchemeException("Missing 'Name' value");
                schemeName = name;
                var displayName = jToken["DisplayName"]?.Value<string>()
                                  ?? throw new JsonAuthenticationSchemeException("Missing 'DisplayName' value");
                var handlerString = jToken["HandlerType"]?.Value<string>()
                                    ?? throw new JsonAuthenticationSchemeException("Missing 'HandlerType' value");
                // ToString re-emits the token as indented JSON. Map hashes that text, so
                // whitespace differences in the file do not change the hash.
                var options = jToken["Options"]?.ToString()
                              ?? throw new JsonAuthenticationSchemeException("Missing 'Options' value");

                // Passing true makes an unresolvable name throw. Types outside the calling
                // assembly and core library need an assembly-qualified name.
                var handlerType = Type.GetType(handlerString, true);
                var scheme = Map(name, displayName, handlerType, options);
                schemes.Add(scheme);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unable to load scheme '{schemeName}'", schemeName);
            }
        }

        return schemes;
    }

    public virtual async Task<JArray?> LoadSchemeJson(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        using var streamReader = File.OpenText(path);
        using var jsonReader = new JsonTextReader(streamReader);
        return await JArray.LoadAsync(jsonReader);
    }
}
