/*
 * Exposes the SAML configuration and artifact store registrations on the Identity Server builder,
 * so they can be chained during server setup. Each method passes its optional options callback
 * unchanged to the matching service-collection extension and returns the same builder.
 */
using Microsoft.Extensions.DependencyInjection;
using Cydetra.Saml.EntityFramework.Extensions;
using Cydetra.Saml.EntityFramework.Options;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Options;
using System;

namespace Cydetra.Saml.DuendeIdentityServer.EntityFramework
{
    public static class IdentityServerBuilderExtensions
    {
        /// <summary>
        /// Registers SAML specific implementations of Identity Server store interfaces.
        /// </summary>
        public static IIdentityServerBuilder AddSamlConfigurationStore(
            this IIdentityServerBuilder builder,
            Action<SamlConfigurationStoreOptions> storeOptionsAction = null)
        {
            // The callback defaults to null and is forwarded as is; how a null callback is handled
            // is up to the service-collection extension.
            builder.Services.AddSamlConfigurationStore(storeOptionsAction);

            // Returning the incoming builder lets further registrations chain onto it.
            return builder;
        }

        /// <summary>
        /// Registers SAML specific implementations of Identity Server store interfaces.
        /// </summary>
        public static IIdentityServerBuilder AddSamlArtifactStore(
            this IIdentityServerBuilder builder,
            Action<SamlArtifactStoreOptions> storeOptionsAction = null)
        {
            builder.Services.AddSamlArtifactStore(storeOptionsAction);

            return builder;
        }
    }
}
