/*
 * Pairs a hash of a scheme's options JSON with the options object parsed from it. The constructor
 * rejects a blank hash or null options.
 */
using Microsoft.AspNetCore.Authentication;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

public class CachedAuthenticationSchemeOptions
{
    public CachedAuthenticationSchemeOptions(string hash, AuthenticationSchemeOptions options)
    {
        if (string.IsNullOrWhiteSpace(hash))
        {
            throw new ArgumentNullException(nameof(hash));
        }

        if (options is null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        Hash = hash;
        Options = options;
    }

    public string Hash { get; }
    public AuthenticationSchemeOptions Options { get; }
}
