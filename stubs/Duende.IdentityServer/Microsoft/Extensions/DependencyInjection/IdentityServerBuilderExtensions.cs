// Stand-in for IdentityServer's builder methods that fill its stores.
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Interfaces;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Microsoft.EntityFrameworkCore;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The builder methods that fill the host's stores.
/// </summary>
public static class IdentityServerBuilderExtensions
{
    /// <summary>
    /// Serves the given clients from memory.
    /// </summary>
    public static IIdentityServerBuilder AddInMemoryClients(this IIdentityServerBuilder builder, IEnumerable<Client> clients)
    {
        builder.Services.AddSingleton(clients);
        builder.Services.AddTransient<IClientStore, InMemoryClientStore>();
        return builder;
    }

    /// <summary>
    /// Serves the given identity resources from memory.
    /// </summary>
    public static IIdentityServerBuilder AddInMemoryIdentityResources(this IIdentityServerBuilder builder, IEnumerable<IdentityResource> identityResources)
    {
        builder.Services.AddSingleton(identityResources);
        builder.Services.AddTransient<IResourceStore, InMemoryResourcesStore>();
        return builder;
    }

    /// <summary>
    /// Reads dynamic identity providers from the given store.
    /// </summary>
    public static IIdentityServerBuilder AddIdentityProviderStore<T>(this IIdentityServerBuilder builder)
        where T : class, IIdentityProviderStore
    {
        builder.Services.AddTransient<IIdentityProviderStore, T>();
        return builder;
    }

    /// <summary>
    /// Registers the EF configuration context (one instance per scope, also as IConfigurationDbContext).
    /// </summary>
    public static IIdentityServerBuilder AddConfigurationStore(this IIdentityServerBuilder builder, Action<DbContextOptionsBuilder> configureDbContext)
    {
        ArgumentNullException.ThrowIfNull(configureDbContext);
        builder.Services.AddDbContext<ConfigurationDbContext>(configureDbContext);
        builder.Services.AddScoped<IConfigurationDbContext>(resolver => resolver.GetRequiredService<ConfigurationDbContext>());
        return builder;
    }
}
