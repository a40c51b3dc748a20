/*
 * Stores a SAML endpoint as its URI's original string plus its binding type, so it can pass
 * through JSON, and ToEndpoint rebuilds a SamlEndpoint from those two values.
 */
using Cydetra.AspNetCore.Authentication.Saml2p;
using System;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities
{
    public class SamlEndpointLite
    {
        public SamlEndpointLite()
        {
        }

        public SamlEndpointLite(SamlEndpoint endpoint)
        {
            Endpoint = endpoint.Endpoint.OriginalString;
            BindingType = endpoint.BindingType;
        }

        public String Endpoint { get; set; }
        public SamlBindingTypes BindingType { get; set; }

        public SamlEndpoint ToEndpoint() => new SamlEndpoint(Endpoint, BindingType);
    }
}
