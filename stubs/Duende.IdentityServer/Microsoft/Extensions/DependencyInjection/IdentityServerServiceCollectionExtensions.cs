// Stand-in for IdentityServer's host registration: AddIdentityServer() and the builder it returns.
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The host's registrations, for plug-ins to add to.
/// </summary>
public interface IIdentityServerBuilder
{
    IServiceCollection Services { get; }
}

/// <summary>
/// The builder AddIdentityServer() returns.
/// </summary>
public class IdentityServerBuilder : IIdentityServerBuilder
{
    public IdentityServerBuilder(IServiceCollection services)
    {
        this.Services = services ?? throw new ArgumentNullException(nameof(services));
    }

    public IServiceCollection Services { get; }
}

public static class IdentityServerServiceCollectionExtensions
{
    /// <summary>
    /// Registers the host services: options (also as a plain singleton), server URLs and issuer from the request,
    /// an in-memory RSA signing key, the cookie user session, in-memory grants, message stores over data
    /// protection, the event service (to every registered IEventSink), the return-URL parser composite, the
    /// profile service and the end-session validator. Clients and identity resources come from the builder.
    /// </summary>
    public static IIdentityServerBuilder AddIdentityServer(this IServiceCollection services, Action<IdentityServerOptions> setupAction = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddOptions<IdentityServerOptions>();
        if (setupAction != null)
        {
            services.Configure(setupAction);
        }

        services.AddSingleton(resolver => resolver.GetRequiredService<IOptions<IdentityServerOptions>>().Value);
        services.AddHttpContextAccessor();
        services.AddDataProtection();

        services.TryAddTransient<IServerUrls, DefaultServerUrls>();
        services.TryAddTransient<IIssuerNameService, DefaultIssuerNameService>();
        services.TryAddSingleton<IKeyMaterialService, InMemoryKeyMaterialService>();
        services.TryAddScoped<IUserSession, DefaultUserSession>();
        services.TryAddSingleton<IPersistedGrantStore, InMemoryPersistedGrantStore>();
        services.TryAddTransient<IMessageStore<ErrorMessage>, ProtectedDataMessageStore<ErrorMessage>>();
        services.TryAddTransient<IMessageStore<LogoutMessage>, ProtectedDataMessageStore<LogoutMessage>>();
        services.TryAddTransient<IEventService, DefaultEventService>();
        services.TryAddTransient<ReturnUrlParser>();
        services.TryAddTransient<IProfileService, DefaultProfileService>();
        services.TryAddTransient<IEndSessionRequestValidator, EndSessionRequestValidator>();
        services.TryAddTransient<ICancellationTokenProvider, DefaultHttpContextCancellationTokenProvider>();

        return new IdentityServerBuilder(services);
    }
}
