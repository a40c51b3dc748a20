using System;
using Duende.IdentityServer.Services;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.DuendeIdentityServer.Configuration
{
    /// <summary>
    /// Maps to the IdentityServer configuration object.
    /// </summary>
    public class SamlPathConfiguration : ISamlPathConfiguration
    {
        private readonly IServerUrls serverUrls;
        private readonly Lazy<string> cachedIssuerUri;

        /// <summary>
        /// The SamlPathConfiguration constructor.
        /// </summary>
        public SamlPathConfiguration(IIssuerNameService issuerNameService, IServerUrls serverUrls)
        {
            // The service is only checked here and captured by the lazy factory. It is not stored
            // as a field.
            _ = issuerNameService ?? throw new ArgumentNullException(nameof(issuerNameService));
            this.serverUrls = serverUrls ?? throw new ArgumentNullException(nameof(serverUrls));

            // The issuer is resolved on first use and then fixed for the lifetime of this
            // instance. The async lookup is waited on synchronously, so its first call blocks. If
            // the lookup fails, the exception surfaces through IssuerUri.
            cachedIssuerUri = new Lazy<string>(() => issuerNameService.GetCurrentAsync().Result);
        }

        /// <summary>
        /// Mapped to the base path of the server URLs.
        /// </summary>
        public string RootPath { get => serverUrls.BasePath; }

        /// <summary>
        /// Mapped to the base URL of the server URLs.
        /// </summary>
        public string RootUrl { get => serverUrls.BaseUrl; }

        /// <summary>
        /// Returns the cached issuer URI provided by the issuer name service.
        /// </summary>
        public string IssuerUri { get => cachedIssuerUri.Value; }
    }
}
