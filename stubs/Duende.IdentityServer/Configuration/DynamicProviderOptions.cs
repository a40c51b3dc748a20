// Stand-in for IdentityServer's dynamic provider options: which handler and options type serve each stored provider type.
using Microsoft.AspNetCore.Authentication;

namespace Duende.IdentityServer.Configuration;

/// <summary>
/// The provider types that stored identity providers can have.
/// </summary>
public class DynamicProviderOptions
{
    private readonly Dictionary<string, DynamicProviderType> providerTypes = new();

    /// <summary>
    /// Serves stored providers of the given type with the handler and options type given.
    /// </summary>
    public void AddProviderType<THandler, TOptions, TIdentityProvider>(string type)
        where THandler : IAuthenticationRequestHandler
        where TOptions : AuthenticationSchemeOptions
        where TIdentityProvider : Models.IdentityProvider
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(type);
        this.providerTypes[type] = new DynamicProviderType(typeof(THandler), typeof(TOptions), typeof(TIdentityProvider));
    }

    /// <summary>
    /// The registration for a provider type, or null.
    /// </summary>
    public DynamicProviderType FindProviderType(string type)
    {
        return type != null && this.providerTypes.TryGetValue(type, out var providerType) ? providerType : null;
    }
}

/// <summary>
/// The handler, options and identity provider types of one dynamic provider type.
/// </summary>
public record DynamicProviderType(Type HandlerType, Type OptionsType, Type IdentityProviderType);
