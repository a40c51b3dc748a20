/*
 * Pairs an endpoint URI with a SAML binding type and converts it into the library's Service model.
 * Each SamlBindingTypes value is mapped to its SAML 2.0 binding URI.
 */
using System;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class SamlEndpoint
    {
        public Uri Endpoint { get; }

        public SamlBindingTypes BindingType { get;  }

        /// <summary>
        /// Null is rejected first with ArgumentNullException. After that the string must be an
        /// absolute URI, since new Uri throws UriFormatException for a relative or malformed value.
        /// </summary>
        public SamlEndpoint(string endpoint, SamlBindingTypes bindingType)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            Endpoint = new Uri(endpoint);
            BindingType = bindingType;
        }

        /// <summary>
        /// OriginalString passes the endpoint exactly as it was given, not the normalized form. Any
        /// binding type outside the four handled cases throws ArgumentOutOfRangeException.
        /// </summary>
        internal Cydetra.Saml.Models.Service ToService()
        {
            string bindingType;
            switch (BindingType)
            {
                case SamlBindingTypes.HttpRedirect:
                    bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
                    break;
                case SamlBindingTypes.HttpPost:
                    bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
                    break;
                case SamlBindingTypes.Soap:
                    bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
                    break;
                case SamlBindingTypes.HttpArtifact:
                    bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new Cydetra.Saml.Models.Service(bindingType, Endpoint.OriginalString, 0, false);
        }
    }
}
