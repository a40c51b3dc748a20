/*
 * Registers the EF Core SAML configuration store: a caller-filled SamlConfigurationStoreOptions as
 * a singleton, the SamlConfigurationDbContext, and scoped ISamlConfigurationDbContext and
 * IServiceProviderStore implementations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Options;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Stores;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions
{
    public static class CoreIdentityServerBuilderExtensions
    {
        public static IServiceCollection AddSamlConfigurationStore(this IServiceCollection services,
            Action<SamlConfigurationStoreOptions> storeOptionsAction = null)
        {
            var storeOptions = new SamlConfigurationStoreOptions();
            storeOptionsAction?.Invoke(storeOptions);

            services.AddSingleton(storeOptions);

            // ConfigureDbContext is read only after the caller's action has run, so whatever that
            // action set is what configures the context.
            services.AddDbContext<SamlConfigurationDbContext>(storeOptions.ConfigureDbContext);

            services.AddScoped<ISamlConfigurationDbContext, SamlConfigurationDbContext>();
            services.AddScoped<IServiceProviderStore, ServiceProviderStore>();

            return services;
        }
    }
}
