using System;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Cydetra.AspNetCore.Authentication.Saml2p.Cookies;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using Cydetra.Saml;
using Cydetra.Saml.Caching;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Parsers;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.AspNetCore.Authentication.Saml2p;

public static class Saml2pAuthenticationExtensions
{
    /// <summary>
    /// Uses scheme name "Saml2p", display name "SAML2P" and no option changes.
    /// </summary>
    public static AuthenticationBuilder AddSaml2p(this AuthenticationBuilder builder)
    {
        return builder.AddSaml2p("Saml2p", _ => { });
    }

    public static AuthenticationBuilder AddSaml2p(
        this AuthenticationBuilder builder,
        Action<Saml2pAuthenticationOptions> configureOptions)
    {
        return builder.AddSaml2p("Saml2p", configureOptions);
    }

    public static AuthenticationBuilder AddSaml2p(
        this AuthenticationBuilder builder,
        string authenticationScheme,
        Action<Saml2pAuthenticationOptions> configureOptions)
    {
        return builder.AddSaml2p(authenticationScheme, "SAML2P", configureOptions);
    }

    public static AuthenticationBuilder AddSaml2p(
        this AuthenticationBuilder builder,
        string authenticationScheme,
        string displayName,
        Action<Saml2pAuthenticationOptions> configureOptions)
    {
        // Shared registrations use TryAdd, so calling AddSaml2p for several schemes does not
        // duplicate them.
        builder.Services.AddSamlSpCoreRegistrations();

        builder.AddRemoteScheme<Saml2pAuthenticationOptions, Saml2pAuthenticationHandler>(
            authenticationScheme,
            displayName,
            configureOptions);

        // TryAddEnumerable adds the post-configure step once however many schemes are registered,
        // and it runs for every named options instance. It is added after AddRemoteScheme so that it
        // runs after the sign-in scheme is set, which SignOutScheme takes as its default.
        builder.Services.TryAddEnumerable(
            ServiceDescriptor.Singleton<IPostConfigureOptions<Saml2pAuthenticationOptions>, Saml2pAuthenticationPostConfigureOptions>());

        return builder;
    }

    /// <summary>
    /// Unlike the core registration this is a plain Add, so it is not skipped when a store is
    /// already present. Resolving a single ISamlArtifactStore returns the last one registered, so
    /// this store overrides the default whether called before or after AddSamlSpCoreRegistrations.
    /// </summary>
    public static IServiceCollection AddCustomArtifactStore<T>(this IServiceCollection services)
        where T : class, ISamlArtifactStore
    {
        services.AddTransient<ISamlArtifactStore, T>();
        return services;
    }
    /// <summary>
    /// Every TryAdd here keeps an application's earlier registration of the same service, so
    /// replacements must be registered before this runs.
    /// </summary>
    public static IServiceCollection AddSamlSpCoreRegistrations(this IServiceCollection services)
    {
        services.AddMemoryCache();
        services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        services.TryAddScoped<ISamlFactory<IServiceProviderMetadataGenerator>,
           ServiceProviderMetadataGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleSignOnRequestGenerator>,
            SamlSingleSignOnRequestGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutRequestGenerator>,
            SamlSingleLogoutRequestGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutResponseGenerator>,
            SamlSingleLogoutResponseGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleSignOnResponseValidator>,
            SamlSingleSignOnResponseValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutSpRequestValidator>,
            SamlSingleLogoutRequestValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlSingleLogoutSpResponseValidator>,
            SamlSingleLogoutResponseValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResolutionRequestGenerator>,
            SamlArtifactResolutionRequestGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResolveValidator>,
            SamlArtifactResolveValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResponseGenerator>,
            SamlArtifactResponseGeneratorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlArtifactResolveSpRequestValidator>,
            SamlArtifactResolveRequestValidatorFactory>();
        services.TryAddScoped<ISamlFactory<ISamlMessageDestinationValidator>,
            SamlMessageDestinationValidatorFactory>();

        services.TryAddScoped<ISamlBindingService, SamlBindingService>();
        services.TryAddScoped<ISamlSigningService, SamlSigningService>();
        services.TryAddScoped<ISamlDecryptionService, SamlDecryptionService>();
        services.TryAddScoped<IDateTimeService, SamlDateTimeService>();
        services.TryAddScoped<ISamlTimeComparer, SamlTimeComparer>();
        services.TryAddScoped<ISamlCorrelationStore, CookieCorrelationStore>();
        services.TryAddScoped<ISamlEndpointService, SamlEndpointService>();
        services.TryAddScoped<ISamlNameValueCollectionConverter, SamlNameValueCollectionConverter>();
        services.TryAddScoped<ISamlArtifactService, SamlArtifactService>();
        services.TryAddScoped<ISamlRelayStateValidator, SamlRelayStateValidator>();
        services.TryAddScoped<ISamlMetadataSerializer, SamlMetadataSerializer>();
        services.TryAddScoped<ISoapRequestService, SoapRequestService>();

        services.TryAddSingleton<ISamlSignatureValidationService, SamlSignatureValidationService>();
        services.TryAddSingleton<ISamlMetadataParser, SamlMetadataParser>();
        services.TryAddSingleton<ISamlMetadataSignatureValidator, SamlMetadataSignatureValidator>();
        // The default artifact store is a singleton, so stored artifacts live in this process only
        // and are not shared between instances.
        services.TryAddSingleton<ISamlArtifactStore, SamlInMemoryArtifactStore>();

        services.TryAddScoped<IReplayDetectionService, ReplayDetectionService>();
        // The replay cache is backed by IDistributedCache; the in-memory implementation added
        // below is only used when no other distributed cache was registered first.
        services.TryAddScoped<IReplayCache, DistributedReplayCache>();
        services.TryAddScoped<ICustomSamlValidationOverride, DefaultCustomSamlValidationOverride>();
        services.AddDistributedMemoryCache();
        services.TryAddTransient<ISamlMessageXmlSerializer, SamlMessageXmlSerializer>();

        return services;
    }
}
