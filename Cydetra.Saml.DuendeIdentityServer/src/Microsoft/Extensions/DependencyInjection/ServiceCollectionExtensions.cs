/*
 * Registers the SAML identity-provider options under several service types and builds the router
 * that maps request paths to SAML endpoint names. The path map is computed once from the options
 * at registration time. The router itself is created lazily on first resolve.
 */
using System.Collections.Generic;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Hosting;

namespace Microsoft.Extensions.DependencyInjection
{
    internal static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddOptionsAndDependentServices(this IServiceCollection services, SamlIdpOptions options)
        {
            // The same instance is registered as SamlIdpOptions and as SamlOptions, so both
            // resolve to one shared object.
            services.AddSingleton(options);
            services.AddSingleton<SamlOptions>(options);
            // Signing options are derived once, here, from the values present at registration.
            services.AddSingleton<SigningOptions>(options.ToSigningOptions());
            services.AddSingleton(options.CspOptions);

            // Each path is the result of EnsureTrailingSlash on SamlEndpoint followed by a fixed
            // suffix. Later changes to SamlEndpoint do not alter these routes.
            var endpointPathToNameMap = new Dictionary<string, SamlEndpointName>
            {
                { $"{options.SamlEndpoint.EnsureTrailingSlash()}metadata", SamlEndpointName.Metadata },
                { $"{options.SamlEndpoint.EnsureTrailingSlash()}sso", SamlEndpointName.SignOn },
                { $"{options.SamlEndpoint.EnsureTrailingSlash()}slo", SamlEndpointName.SingleLogout },
                { $"{options.SamlEndpoint.EnsureTrailingSlash()}ars", SamlEndpointName.ArtifactResolve }
            };
            // The factory runs on the router's first resolve, collecting every SamlEndpointMapping
            // registered by then together with a logger.
            services.AddSingleton<ISamlEndpointRouter>(resolver =>
            {
                return new SamlEndpointRouter(endpointPathToNameMap,
                    resolver.GetServices<SamlEndpointMapping>(),
                    resolver.GetRequiredService<Microsoft.Extensions.Logging.ILogger<SamlEndpointRouter>>());
            });
            return services;
        }
    }
}
