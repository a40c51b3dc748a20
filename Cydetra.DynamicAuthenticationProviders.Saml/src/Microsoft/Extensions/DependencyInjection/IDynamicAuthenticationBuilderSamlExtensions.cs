using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Extension methods that plug SAML 2.0 into the dynamic authentication provider system.
    /// </summary>
    public static class IDynamicAuthenticationBuilderSamlExtensions
    {
        /// <summary>
        /// Adds SAML 2.0 support to the dynamic authentication providers.
        /// </summary>
        /// <param name="builder">The dynamic authentication builder.</param>
        /// <param name="optionsAugmenter">
        /// Provides further customization of options.
        /// This delegate is registered as a singleton and used to configure all dynamic providers.
        /// </param>
        /// <returns>The dynamic authentication builder.</returns>
        public static IDynamicAuthenticationBuilder AddSaml(this IDynamicAuthenticationBuilder builder
            , Action<Saml2pAuthenticationOptions> optionsAugmenter = null)
        {
            if (optionsAugmenter != null)
            {
                // Registered only when one is given. Consumers that resolve
                // Action<Saml2pAuthenticationOptions> would otherwise find none.
                builder.Services.AddSingleton(optionsAugmenter);
            }

            Saml2pAuthenticationExtensions.AddSamlSpCoreRegistrations(builder.Services);
            // TryAddEnumerable keeps the post-configure step from being registered twice when
            // AddSaml is called more than once.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<Saml2pAuthenticationOptions>, Saml2pAuthenticationPostConfigureOptions>());
            
            // Configure callbacks run each time the options are built. Calling AddSaml twice would
            // add the handler map entry twice, and Dictionary.Add would then throw if HandlerMap
            // is a dictionary.
            builder.Services.Configure<DynamicAuthenticationSchemeOptions>(options =>
            {
                // Maps the handler type to its options type, so stored providers of this handler
                // are deserialized as Saml2pAuthenticationOptions.
                options.HandlerMap.Add(typeof(Saml2pAuthenticationHandler), typeof(Saml2pAuthenticationOptions));
                // Both converters are needed. The options converter serializes through types that
                // contain SamlEndpoint values, and those in turn go through the endpoint
                // converter.
                options.SerializerSettings.Converters.Add(new SamlEndpointConverter());
                options.SerializerSettings.Converters.Add(new Saml2pAuthenticationOptionsConverter());                
            });

            return builder;
        }
    }
}
