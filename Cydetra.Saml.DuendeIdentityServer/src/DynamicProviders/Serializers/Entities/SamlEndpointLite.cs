using Cydetra.AspNetCore.Authentication.Saml2p;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;

/// <summary>
/// SamlEndpoint serialization
/// </summary>
public class SamlEndpointLite
{
    /// <summary>
    /// Constructor
    /// </summary>
    public SamlEndpointLite()
    {
    }

    /// <summary>
    /// ctor
    /// </summary>
    public SamlEndpointLite(SamlEndpoint endpoint)
    {
        // OriginalString keeps the address exactly as it was given, rather than in the normalised
        // form Uri would produce. ToEndpoint then rebuilds an equal endpoint from the text.
        Endpoint = endpoint.Endpoint.OriginalString;
        BindingType = endpoint.BindingType;
    }

    /// <summary>
    /// SAML2 endpoint.
    /// </summary>
    public string Endpoint { get; set; }

    /// <summary>
    /// The binding types.
    /// </summary>
    public SamlBindingTypes BindingType { get; set; }

    /// <summary>
    /// Copy to SamlEndpoint
    /// </summary>
    public SamlEndpoint ToEndpoint()
    {
        // A null or malformed stored Endpoint reaches the SamlEndpoint constructor as is. No check
        // is made here.
        return new SamlEndpoint(Endpoint, BindingType);
    }
}
