using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.Models
{
    /// <summary>
    /// Holds information about a SAML Identity Provider
    /// </summary>
    public class IdentityProvider
    {
        /// <summary>
        /// EntityId URI for this identity provider
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// SingleSignOnService URI(s) for this identity provider
        /// </summary>
        public List<Service> SingleSignOnService { get; set; } = new List<Service>();

        /// <summary>
        /// SingleLogoutService URI(s) for this identity provider
        /// </summary>
        public List<Service> SingleLogoutService { get; set; } = new List<Service>();

        /// <summary>
        /// List of signing certificates that this IdentityProvider uses to sign SAML requests / responses
        /// </summary>
        public List<X509Certificate2> SigningCertificates { get; set; } = new List<X509Certificate2>();
    }
}
