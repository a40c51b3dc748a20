/*
 * Base for scheme stores. It turns a scheme's stored JSON options into a
 * DynamicAuthenticationScheme and reuses the previously parsed options object while the JSON text
 * is unchanged. Subclasses supply storage through AddScheme, GetScheme and GetAllSchemes, and call
 * Map while reading.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Exceptions;
using System.Security.Cryptography;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

public abstract class BaseAuthenticationSchemeStore : IAuthenticationSchemeStore
{
    private readonly DynamicAuthenticationSchemeOptions options;
    /// <summary>
    /// Keyed by scheme name, it stores the JSON hash and the parsed options. It lives as long as
    /// the store instance and is guarded by locking itself.
    /// </summary>
    private readonly Dictionary<string, CachedAuthenticationSchemeOptions> cachedOptions = [];

    public abstract Task AddScheme(DynamicAuthenticationScheme scheme);
    public abstract Task<DynamicAuthenticationScheme> GetScheme(string scheme);
    public abstract Task<IEnumerable<DynamicAuthenticationScheme>> GetAllSchemes();

    public BaseAuthenticationSchemeStore(IOptions<DynamicAuthenticationSchemeOptions> options) =>
        this.options = options?.Value ?? throw new ArgumentNullException(nameof(options));

    /// <summary>
    /// Lets a caller share or pre-fill the cache dictionary.
    /// </summary>
    internal BaseAuthenticationSchemeStore(IOptions<DynamicAuthenticationSchemeOptions> options, Dictionary<string, CachedAuthenticationSchemeOptions> cachedOptions)
        : this(options) => this.cachedOptions = cachedOptions;

    public virtual DynamicAuthenticationScheme Map(string name, string displayName, Type handlerType, string optionsJson)
    {
        if (!options.HandlerMap.TryGetValue(handlerType, out var optionsType))
        {
            throw new AuthenticationHandlerMapperException($"Could not find options type for handler type of {handlerType}");
        }

        // Lookup, parsing and the store all run under one lock, so concurrent calls for the same
        // name cannot interleave.
        lock (cachedOptions)
        {
            string? newHash = null;
            if (cachedOptions.TryGetValue(name, out var cachedOption))
            {
                // The hash is computed here only when an entry exists, and reused below so changed
                // JSON is hashed once. For example, a second call for "oidc" with identical text
                // returns a new scheme wrapping the same cached options instance.
                newHash = ComputeHash(optionsJson);
                if (string.CompareOrdinal(newHash, cachedOption.Hash) == 0)
                {
                    return new DynamicAuthenticationScheme(name, displayName, handlerType, cachedOption.Options);
                }
            }

            var parsedOptions = JsonConvert.DeserializeObject(optionsJson, optionsType, this.options.SerializerSettings);
            // If deserialization yields null or an object that is not AuthenticationSchemeOptions,
            // the cast gives null and the constructor throws ArgumentNullException.
            cachedOptions[name] = new CachedAuthenticationSchemeOptions(newHash ?? ComputeHash(optionsJson), parsedOptions as AuthenticationSchemeOptions);
            return new DynamicAuthenticationScheme(name, displayName, handlerType, parsedOptions as AuthenticationSchemeOptions);
        }
    }

    public virtual string ComputeHash(string value)
    {
        using var sha1 = SHA1.Create();
        // SHA-1 yields 20 bytes, so the Base64 result is always 28 characters.
        return Convert.ToBase64String(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value)));
    }
}
