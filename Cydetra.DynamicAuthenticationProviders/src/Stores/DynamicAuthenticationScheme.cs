/*
 * Extends AuthenticationScheme with the options object its handler uses. The constructor rejects
 * null options.
 */
using Microsoft.AspNetCore.Authentication;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

public class DynamicAuthenticationScheme : AuthenticationScheme
{
    public DynamicAuthenticationScheme(string name, string displayName, Type handlerType, AuthenticationSchemeOptions options) : base(name, displayName, handlerType)
    {
        Options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public AuthenticationSchemeOptions Options { get; set; }
}
