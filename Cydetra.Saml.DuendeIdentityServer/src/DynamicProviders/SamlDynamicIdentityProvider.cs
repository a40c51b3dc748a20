/*
 * Keeps a SAML identity provider's authentication options as a JSON string in the Duende
 * IdentityProvider property bag under "SamlAuthenticationOptions", with the provider type set to
 * "saml2p". The getter deserializes on each read and the setter serializes on each write, both
 * through SerializerSettings, whose converters handle certificates, endpoints and the options
 * object.
 */
using Duende.IdentityServer.Models;
using Newtonsoft.Json;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers;
using System;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders
{
    public class SamlDynamicIdentityProvider : IdentityProvider
    {
        public SamlDynamicIdentityProvider() : base("saml2p")
        {
        }

        public SamlDynamicIdentityProvider(IdentityProvider other) : base("saml2p", other)
        {
        }

        public Saml2pAuthenticationOptions SamlAuthenticationOptions
        {
            // Each read builds a new options object, so changes made to the returned object are
            // not stored unless it is assigned back.
            get => DeserializeOptions(this["SamlAuthenticationOptions"]);
            set => this["SamlAuthenticationOptions"] = SerializeOptions(value);
        }

        #region Serialization

        /// <summary>
        /// Null members are left out of the JSON, and self-references are skipped instead of
        /// throwing.
        /// </summary>
        public static readonly JsonSerializerSettings SerializerSettings = new() 
        { 
            NullValueHandling = NullValueHandling.Ignore, 
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore, 
            Converters = 
            { 
                new X509Certificate2Converter(),
                new SamlEndpointConverter(),
                new Saml2pAuthenticationOptionsConverter()
            } 
        };

        private Saml2pAuthenticationOptions DeserializeOptions(string serializedOptions)
        {
            // A missing, empty or whitespace value gives null instead of a JSON parse error.
            if (string.IsNullOrWhiteSpace(serializedOptions)) return null;
            return JsonConvert.DeserializeObject<Saml2pAuthenticationOptions>(serializedOptions, SerializerSettings);
        }

        private string SerializeOptions(Saml2pAuthenticationOptions samlAuthenticationOptions)
        {
            // Null is rejected here, so the options cannot be cleared through this setter.
            if (samlAuthenticationOptions == null) throw new ArgumentNullException(nameof(samlAuthenticationOptions));
            return JsonConvert.SerializeObject(samlAuthenticationOptions, SerializerSettings);
        }

        #endregion
    }
}
