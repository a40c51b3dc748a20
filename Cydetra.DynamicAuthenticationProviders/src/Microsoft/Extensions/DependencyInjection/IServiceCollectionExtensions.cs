/*
 * Registration entry points. AddDynamicProviders makes DynamicAuthenticationSchemeProvider the
 * scheme provider, swaps in an extended options cache and returns a builder for the other calls to
 * chain on. AddOpenIdConnect tells the dynamic options which options type and JSON converter to
 * use for OpenID Connect handlers. AddJsonStore or AddStore supply the IAuthenticationSchemeStore
 * the provider needs, and AddCaching puts a cached provider in front of the dynamic one.
 */
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders;
using Cydetra.DynamicAuthenticationProviders.Caching;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Serializers;
using Cydetra.DynamicAuthenticationProviders.Services;
using Cydetra.DynamicAuthenticationProviders.Stores;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class IServiceCollectionExtensions
    {
        public static IDynamicAuthenticationBuilder AddDynamicProviders(
            this IServiceCollection services, Action<DynamicAuthenticationSchemeOptions> optionsAction = null)
        {
            // A no-op action is used when none is given, so Configure still runs and the options
            // resolve with default values.
            _ = services.Configure(optionsAction ?? (options => { return; }));
            _ = services.AddSingleton<IDateTimeProvider, DateTimeProvider>();

            // AddSingleton appends instead of replacing; the container resolves the last
            // registration for a single service, so this takes effect over the default provider
            // registered earlier.
            _ = services.AddSingleton<Microsoft.AspNetCore.Authentication.IAuthenticationSchemeProvider, DynamicAuthenticationSchemeProvider>();

            // Open generic registration: IOptionsMonitorCache of any options type resolves to
            // ExtendedOptionsCache of that type.
            services.Add(ServiceDescriptor.Singleton(typeof(Microsoft.Extensions.Options.IOptionsMonitorCache<>), typeof(ExtendedOptionsCache<>)));
            _ = services.AddSingleton<IOptionsMonitorService, DefaultOptionsMonitorCacheService>();
            return new DynamicAuthenticationBuilder(services);
        }

        public static IDynamicAuthenticationBuilder AddOpenIdConnect(this IDynamicAuthenticationBuilder builder, Action<OpenIdConnectOptions> optionsAugmenter = null)
        {
            if (optionsAugmenter != null)
            {
                // Registered as a singleton Action of OpenIdConnectOptions; calling this method
                // twice adds two registrations.
                builder.Services.AddSingleton(optionsAugmenter);
            }

            // TryAddEnumerable adds this post-configure step only once, even if AddOpenIdConnect
            // is called repeatedly.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<Microsoft.Extensions.Options.IPostConfigureOptions<OpenIdConnectOptions>, OpenIdConnectPostConfigureOptions>());
            _ = builder.Services.Configure<DynamicAuthenticationSchemeOptions>(options =>
            {
                // Maps the OpenID Connect handler type to its options type and adds the converter
                // used when stored options of that type are deserialized.
                options.HandlerMap.Add(typeof(OpenIdConnectHandler), typeof(OpenIdConnectOptions));
                options.SerializerSettings.Converters.Add(new OpenIdConnectOptionsConverter());
            });

            return builder;
        }

        public static IDynamicAuthenticationBuilder AddJsonStore(this IDynamicAuthenticationBuilder builder, Action<JsonStoreOptions> optionsAction)
        {
            _ = builder.Services.Configure(optionsAction ?? (options => { return; }));
            // Uses AddSingleton, so if AddStore is also called, the later of the two registrations
            // is the one resolved.
            _ = builder.Services.AddSingleton<IAuthenticationSchemeStore, JsonAuthenticationSchemeStore>();

            return builder;
        }

        public static IDynamicAuthenticationBuilder AddStore<T>(this IDynamicAuthenticationBuilder builder) where T : class, IAuthenticationSchemeStore
        {
            _ = builder.Services.AddSingleton<IAuthenticationSchemeStore, T>();

            return builder;
        }

        public static IDynamicAuthenticationBuilder AddCaching(this IDynamicAuthenticationBuilder builder, Action<CachingOptions> optionsAction = null)
        {
            _ = builder.Services.Configure(optionsAction ?? (options => { return; }));

            // The concrete provider is registered under its own type so the delegate below can
            // resolve it directly.
            _ = builder.Services.AddSingleton<DynamicAuthenticationSchemeProvider>();
            // Appended after the registration in AddDynamicProviders, so this one is resolved for
            // the interface only when AddCaching is called after AddDynamicProviders.
            _ = builder.Services.AddSingleton<Microsoft.AspNetCore.Authentication.IAuthenticationSchemeProvider, CachedDynamicAuthenticationSchemeProvider>();
            _ = builder.Services.AddSingleton<IAuthenticationSchemeCache, InMemoryAuthenticationSchemeCache>();
            // Registers the dynamic provider's GetAllSchemesAsync as a Func singleton; each
            // invocation reruns the license check, the store read and the options loading.
            _ = builder.Services.AddSingleton(provider => (Func<System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Microsoft.AspNetCore.Authentication.AuthenticationScheme>>>)provider.GetRequiredService<DynamicAuthenticationSchemeProvider>().GetAllSchemesAsync);

            return builder;
        }
    }
}
