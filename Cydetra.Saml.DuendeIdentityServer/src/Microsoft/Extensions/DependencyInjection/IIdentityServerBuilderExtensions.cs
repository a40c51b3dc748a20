/*
 * Registers the SAML identity-provider plugin and optional SAML service-provider features on an
 * IdentityServer builder's service collection. AddSamlPlugin builds the options from the caller's
 * action and passes them to the shared registration helpers. It then adds the
 * IdentityServer-specific services. The other methods forward to IServiceCollection extensions of
 * the same name and return the builder so calls can be chained. Registrations made with TryAdd
 * keep any implementation registered earlier, while plain Add calls always append another
 * registration.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Events;
using Cydetra.Saml.DuendeIdentityServer.Configuration;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;
using Cydetra.Saml.DuendeIdentityServer.Endpoints;
using Cydetra.Saml.DuendeIdentityServer.Generators;
using Cydetra.Saml.DuendeIdentityServer.Services;
using Cydetra.Saml.DuendeIdentityServer.Stores;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Services;
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension methods to add the SAML2.0 IdP plugin to an IdentityServerBuilder instance.
    /// </summary>
    public static class IIdentityServerBuilderExtensions
    {
        /// <summary>
        /// Adds the SAML plugin.
        /// </summary>
        /// <param name="builder">The IdentityServer builder instance.</param>
        /// <param name="optionsAction">Configuration action to configure the SAML IdP.</param>
        /// <returns></returns>
        public static IIdentityServerBuilder AddSamlPlugin(this IIdentityServerBuilder builder, Action<SamlIdpOptions> optionsAction = null)
        {
            // The action runs once, here, so the values handed to the registrations below are
            // fixed at this call; a null action leaves every option at its default.
            var options = new SamlIdpOptions();
            optionsAction?.Invoke(options);

            // Core services are registered before the options-dependent ones, which receive the
            // already-configured instance rather than reading it back from the container.
            builder.Services.AddCoreSamlPluginServices();
            builder.Services.AddOptionsAndDependentServices(options);

            builder.Services.AddScoped<ISamlPathConfiguration, SamlPathConfiguration>();
            // Registers the type of SamlHostOptions.UserInteraction through a factory, so it is
            // rebuilt from the resolved IdentityServerOptions on each resolve; resolution throws
            // InvalidOperationException if IdentityServerOptions is not registered.
            builder.Services.AddTransient(services =>
            {
                var identityServerOptions = services.GetService<IdentityServerOptions>();
                if (identityServerOptions == null)
                    throw new InvalidOperationException("Unable to resolve IdentityServerOptions");
                var samlHostOptions = new SamlHostOptions(identityServerOptions);
                return samlHostOptions.UserInteraction;
            });

            // The SingleLogout name matches the entry that AddOptionsAndDependentServices maps to
            // the "slo" path, which connects this endpoint type to that route.
            builder.Services.AddSamlEndpoint<SamlSingleLogoutEndpoint>(SamlEndpointName.SingleLogout);

            builder.Services.AddTransient<ISamlSingleSignOnInteractionGenerator, SamlSingleSignOnInteractionGenerator>();

            builder.Services.AddTransient<ISamlClaimsService, SamlClaimsService>();
            builder.Services.AddScoped<ISamlUserSessionService, SamlUserSessionService>();

            // TryAdd keeps any key service registered before AddSamlPlugin, so a host can supply
            // its own by registering it first.
            builder.Services.TryAddTransient<ISamlKeyService, SamlKeyService>();

            // The concrete parser is registered once, and both interfaces below resolve through
            // it, so one implementation serves SAML return-URL parsing and IdentityServer's
            // IReturnUrlParser lookups; being transient, each resolve yields a new instance.
            builder.Services.AddTransient<SamlIdentityServerReturnUrlParser>();
            builder.Services.AddTransient<ISamlReturnUrlParser>(s => s.GetService<SamlIdentityServerReturnUrlParser>());
            builder.Services.AddTransient<IReturnUrlParser>(s => s.GetService<SamlIdentityServerReturnUrlParser>());

            // As with the key service, the event service and the stores below use TryAdd, so
            // replacements must be registered before this method runs.
            builder.Services.TryAddTransient<ISamlEventService, SamlEventService>();

            builder.Services.TryAddTransient<ISamlClientStore, SamlClientStore>();
            builder.Services.TryAddTransient<ISamlErrorMessageStore, SamlErrorMessageStore>();
            builder.Services.TryAddTransient<ISamlPersistedGrantStore, SamlPersistedGrantStore>();
            builder.Services.TryAddTransient<ISamlIdentityServerLogoutMessageStore, SamlIdentityServerLogoutMessageStore>();

            builder.Services.AddTransient<ISamlIterativeSloService, SamlIterativeSloService>();

            return builder;
        }

        /// <summary>
        /// Adds the service provider store.
        /// </summary>
        /// <param name="builder">The IdentityServer builder instance.</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static IIdentityServerBuilder AddServiceProviderStore<T>(this IIdentityServerBuilder builder) where T : class, IServiceProviderStore
        {
            // Forwards to the IServiceCollection overload and returns the builder for chaining;
            // the forwarding methods below follow the same pattern.
            builder.Services.AddServiceProviderStore<T>();
            return builder;
        }

        /// <summary>
        /// Adds the in memory service providers.
        /// </summary>
        /// <param name="builder">The IdentityServer builder instance.</param>
        /// <param name="serviceProviders">The service providers.</param>
        /// <returns></returns>
        public static IIdentityServerBuilder AddInMemoryServiceProviders(this IIdentityServerBuilder builder, IEnumerable<Cydetra.Saml.Models.ServiceProvider> serviceProviders)
        {
            builder.Services.AddInMemoryServiceProviders(serviceProviders);
            return builder;
        }

        /// <summary>
        /// Adds a specialized HttpClient for outbound SAML SOAP requests (like ArtifactResolve).
        /// </summary>
        /// <param name="builder"><see cref="IIdentityServerBuilder"/></param>
        /// <param name="configureClient">A delegate that is used to configure an <see cref="T:System.Net.Http.HttpClient" />.</param>
        /// <returns><see cref="IIdentityServerBuilder"/> for chaining.</returns>
        public static IIdentityServerBuilder AddSamlSoapHttpClient(this IIdentityServerBuilder builder, Action<System.Net.Http.HttpClient> configureClient)
        {
            builder.Services.AddSamlSoapHttpClient(configureClient);
            return builder;
        }

        /// <summary>
        /// Adds support for the dynamic providers.
        /// </summary>
        /// <param name="builder"><see cref="IIdentityServerBuilder"/></param>
        /// <param name="optionsAugmenter"></param>
        /// <returns><see cref="IIdentityServerBuilder"/> for chaining.</returns>
        public static IIdentityServerBuilder AddSamlDynamicProvider(this IIdentityServerBuilder builder, Action<Saml2pAuthenticationOptions> optionsAugmenter = null)
        {
            // The augmenter is registered only when a delegate is supplied. It is wrapped in a
            // singleton, so one delegate instance serves every configured provider.
            if (optionsAugmenter != null)
            {
                builder.Services.AddSingleton<ISamlPostConfigureOptionsAugmenter>(new SamlPostConfigureOptionsAugmenter(optionsAugmenter));
            }

            builder.Services.AddSamlSpCoreRegistrations();


            // Registers the "saml2p" provider type with IdentityServer's dynamic providers, tying
            // that type string to the handler, options and provider model used to build each
            // stored SAML provider.
            builder.Services.Configure<IdentityServerOptions>(options =>
            {
                options.DynamicProviders.AddProviderType<Saml2pAuthenticationHandler, Saml2pAuthenticationOptions, SamlDynamicIdentityProvider>("saml2p");
            });


            // SamlConfigureOptions is added with AddSingleton, while the post-configure step uses
            // TryAddEnumerable, which skips the add when the same implementation is already
            // registered.
            builder.Services.AddSingleton<Microsoft.Extensions.Options.IConfigureOptions<Saml2pAuthenticationOptions>, SamlConfigureOptions>();
            builder.Services.TryAddEnumerable(Microsoft.Extensions.DependencyInjection.ServiceDescriptor.Singleton<Microsoft.Extensions.Options.IPostConfigureOptions<Saml2pAuthenticationOptions>, Saml2pAuthenticationPostConfigureOptions>());
            // TryAdd leaves an existing handler registration in place.
            builder.Services.TryAddTransient<Saml2pAuthenticationHandler>();

            return builder;

        }
        /// <summary>
        /// Registers the in-memory SAML Artifact store.
        /// </summary>
        /// <param name="builder">The IdentityServer builder.</param>
        public static IIdentityServerBuilder AddInMemorySamlArtifactStore(this IIdentityServerBuilder builder)
        {
            // Forwards to the service-collection registration of the in-memory artifact store.
            builder.Services.AddInMemoryArtifactStore();
            return builder;
        }

        /// <summary>
        /// Registers a custom ISamlArtifactStore implementation.
        /// </summary>
        public static IIdentityServerBuilder AddCustomArtifactStore<T>(this IIdentityServerBuilder builder)
            where T : class, ISamlArtifactStore
        {
            builder.Services.AddCustomArtifactStore<T>();
            return builder;
        }
    }
}
