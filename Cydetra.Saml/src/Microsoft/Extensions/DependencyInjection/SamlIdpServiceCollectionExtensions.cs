using Microsoft.Extensions.DependencyInjection.Extensions;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.Endpoints;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Registrations of the SAML identity provider core, which a host plug-in builds on.
/// </summary>
public static class SamlIdpServiceCollectionExtensions
{
    /// <summary>
    /// The shared SAML services, the identity provider's validators, generators and services, and the
    /// metadata, single sign-on and artifact resolution endpoints. The host plug-in adds its options,
    /// the single logout endpoint and its own stores. TryAdd keeps a registration made earlier.
    /// </summary>
    public static IServiceCollection AddCoreSamlPluginServices(this IServiceCollection services)
    {
        services.AddSamlSpCoreRegistrations();
        services.AddHttpClient(SamlArtifactResolutionService.SoapHttpClientName);

        services.TryAddScoped<ISamlSigningCertificateStore, SamlSigningCertificateStore>();
        services.TryAddScoped<ISamlNameIdService, SamlNameIdService>();
        services.TryAddScoped<ISamlEncryptionService, SamlEncryptionService>();
        services.TryAddScoped<ISamlPersistedGrantService, SamlPersistedGrantService>();
        services.TryAddScoped<ISamlSignOutUrlGenerationService, SamlSignOutUrlGenerationService>();
        services.TryAddScoped<ISamlArtifactResolutionService, SamlArtifactResolutionService>();

        services.TryAddScoped<ISamlArtifactResolutionRequestGenerator, SamlArtifactResolutionRequestGenerator>();
        services.TryAddScoped<ISamlArtifactResponseGenerator, SamlIdpArtifactResponseGenerator>();
        services.TryAddScoped<ISamlSingleSignOnResponseGenerator, SamlSingleSignOnResponseGenerator>();
        services.TryAddScoped<ISamlSingleLogoutResponseGenerator, SamlSingleLogoutResponseGenerator>();
        services.TryAddScoped<ISamlSloRequestGenerator, SamlSloRequestGenerator>();
        services.TryAddScoped<IIdentityProviderMetadataGenerator, IdentityProviderMetadataGenerator>();

        services.TryAddScoped<SamlIdpMessageValidator>();
        services.TryAddScoped<ISamlSingleSignOnRequestValidator>(x => x.GetRequiredService<SamlIdpMessageValidator>());
        services.TryAddScoped<ISamlSingleLogoutRequestValidator>(x => x.GetRequiredService<SamlIdpMessageValidator>());
        services.TryAddScoped<ISamlSingleLogoutIdpResponseValidator>(x => x.GetRequiredService<SamlIdpMessageValidator>());
        services.TryAddScoped<ISamlArtifactResolveIdpRequestValidator>(x => x.GetRequiredService<SamlIdpMessageValidator>());
        services.TryAddSingleton<ISamlStartupValidator, SamlStartupValidator>();

        services.AddSamlEndpoint<SamlMetadataEndpoint>(SamlEndpointName.Metadata);
        services.AddSamlEndpoint<SamlSingleSignOnEndpoint>(SamlEndpointName.SignOn);
        services.AddSamlEndpoint<SamlArtifactResolutionEndpoint>(SamlEndpointName.ArtifactResolve);

        return services;
    }

    /// <summary>
    /// Lets T serve the named endpoint; a later registration for the same name wins.
    /// </summary>
    public static IServiceCollection AddSamlEndpoint<T>(this IServiceCollection services, SamlEndpointName name)
        where T : class, ISamlEndpoint
    {
        services.AddTransient<T>();
        services.AddSingleton(new SamlEndpointMapping(name, typeof(T)));
        return services;
    }

    /// <summary>
    /// Serves the service providers from the given store.
    /// </summary>
    public static IServiceCollection AddServiceProviderStore<T>(this IServiceCollection services)
        where T : class, IServiceProviderStore
    {
        services.AddScoped<IServiceProviderStore, T>();
        return services;
    }

    /// <summary>
    /// Serves the given service providers from memory.
    /// </summary>
    public static IServiceCollection AddInMemoryServiceProviders(this IServiceCollection services, IEnumerable<Cydetra.Saml.Models.ServiceProvider> serviceProviders)
    {
        services.AddSingleton<IServiceProviderStore>(new InMemoryServiceProviderStore(serviceProviders));
        return services;
    }

    /// <summary>
    /// Configures the HttpClient that carries outbound SOAP requests such as ArtifactResolve.
    /// </summary>
    public static IServiceCollection AddSamlSoapHttpClient(this IServiceCollection services, Action<HttpClient> configureClient)
    {
        services.AddHttpClient(SamlArtifactResolutionService.SoapHttpClientName, configureClient);
        return services;
    }

    /// <summary>
    /// Keeps artifacts in this process's memory, replacing any artifact store registered before.
    /// </summary>
    public static IServiceCollection AddInMemoryArtifactStore(this IServiceCollection services)
    {
        services.AddSingleton<ISamlArtifactStore, SamlInMemoryArtifactStore>();
        return services;
    }
}
