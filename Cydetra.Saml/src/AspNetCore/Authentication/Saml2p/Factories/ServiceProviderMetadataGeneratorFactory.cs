/*
 * Builds a service provider metadata generator for an options set, giving it the HTTP context
 * accessor and a signing certificate store over a key service for those options.
 */
using System;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class ServiceProviderMetadataGeneratorFactory : ISamlFactory<IServiceProviderMetadataGenerator>
    {
        private readonly IHttpContextAccessor contextAccessor;

        public ServiceProviderMetadataGeneratorFactory(IHttpContextAccessor contextAccessor)
        {
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
        }

        public IServiceProviderMetadataGenerator Create(SamlSpOptions options)
        {
            // Each call builds a new store and key service, so the generator sees the certificates
            // of this options set.
            return new ServiceProviderMetadataGenerator(contextAccessor, new SamlSigningCertificateStore(new SamlOptionsKeyService(options)), options);
        }
    }
}
