/*
 * Holds identity provider settings (entity id, three endpoints and signing certificates) as plain
 * settable properties. Endpoint and certificate values go through the SamlEndpoint and
 * X509Certificate2 converters in SerializerSettings.
 */
using Cydetra.AspNetCore.Authentication.Saml2p;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities
{
    public class IdpOptionsLite
    {
        public string EntityId { get; set; }

        public SamlEndpoint SingleSignOnEndpoint { get; set; }

        public SamlEndpoint SingleLogoutEndpoint { get; set; }

        public SamlEndpoint ArtifactResolutionEndpoint { get; set; }

        [System.Obsolete("Please use SigningCertificates")]
        public X509Certificate2 SigningCertificate { get; set; }

        public ICollection<X509Certificate2> SigningCertificates { get; set; }
    }
}
