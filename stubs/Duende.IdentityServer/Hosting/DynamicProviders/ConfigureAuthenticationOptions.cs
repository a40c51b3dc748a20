// Stand-in for IdentityServer's base for configuring a dynamic provider's authentication options from its stored record.
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Duende.IdentityServer.Hosting.DynamicProviders;

/// <summary>
/// The options being built for a dynamic scheme and the stored identity provider they come from.
/// </summary>
public class ConfigureAuthenticationContext<TAuthenticationOptions, TIdentityProvider>
    where TAuthenticationOptions : AuthenticationSchemeOptions
    where TIdentityProvider : IdentityProvider
{
    public TAuthenticationOptions AuthenticationOptions { get; set; }

    public TIdentityProvider IdentityProvider { get; set; }
}

/// <summary>
/// When the options of a named scheme are built, looks the scheme up in the request's
/// <see cref="IIdentityProviderStore"/>; if it is a stored provider of type <typeparamref name="TIdentityProvider"/>,
/// hands both to <see cref="Configure(ConfigureAuthenticationContext{TAuthenticationOptions, TIdentityProvider})"/>.
/// Other schemes are left as they are.
/// </summary>
public abstract class ConfigureAuthenticationOptions<TAuthenticationOptions, TIdentityProvider> : IConfigureNamedOptions<TAuthenticationOptions>
    where TAuthenticationOptions : AuthenticationSchemeOptions
    where TIdentityProvider : IdentityProvider
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ILogger<ConfigureAuthenticationOptions<TAuthenticationOptions, TIdentityProvider>> logger;

    protected ConfigureAuthenticationOptions(
        IHttpContextAccessor httpContextAccessor,
        ILogger<ConfigureAuthenticationOptions<TAuthenticationOptions, TIdentityProvider>> logger)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Configure(TAuthenticationOptions options)
    {
    }

    public void Configure(string name, TAuthenticationOptions options)
    {
        var store = this.httpContextAccessor.HttpContext?.RequestServices.GetService<IIdentityProviderStore>();
        if (store == null || string.IsNullOrEmpty(name))
        {
            return;
        }

        if (store.GetBySchemeAsync(name).GetAwaiter().GetResult() is TIdentityProvider identityProvider)
        {
            this.logger.LogDebug("Configuring dynamic provider scheme {Scheme}", name);
            this.Configure(new ConfigureAuthenticationContext<TAuthenticationOptions, TIdentityProvider>
            {
                AuthenticationOptions = options,
                IdentityProvider = identityProvider
            });
        }
    }

    protected abstract void Configure(ConfigureAuthenticationContext<TAuthenticationOptions, TIdentityProvider> context);
}
