using System;
using Microsoft.Extensions.DependencyInjection;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.EntityFramework.Options;
using Cydetra.Saml.EntityFramework.Stores;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.EntityFramework.Extensions;

/// <summary>
/// IdentityServer service collection extensions
/// </summary>
public static class CoreIdentityServerBuilderExtensions
{
    /// <summary>
    /// Adds the SAML Artifact store for Entity Framework.
    /// </summary>
    /// <param name="services">The services collection.</param>
    /// <param name="storeOptionsAction">Action to configure the Entity Framework Stores options.</param>
    public static IServiceCollection AddSamlArtifactStore(this IServiceCollection services, 
        Action<SamlArtifactStoreOptions>? storeOptionsAction = null)
    {
        // Options are built once at registration and shared as a singleton, so later changes to
        // the callback have no effect.
        var options = new SamlArtifactStoreOptions();
        storeOptionsAction?.Invoke(options);
        services.AddSingleton(options);

        // ConfigureDbContext is handed over as is; when no callback sets it, the context gets no
        // provider configuration.
        services.AddDbContext<SamlArtifactDbContext>(options.ConfigureDbContext);
        // The interface resolves a separate scoped registration, so it is the same instance as the
        // concrete context only within one scope.
        services.AddScoped<ISamlArtifactDbContext, SamlArtifactDbContext>();

        services.AddScoped<ISamlArtifactStore, SamlArtifactStore>();

        return services;
    }
}
