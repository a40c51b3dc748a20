/*
 * Supplies SAML signing credentials and validation keys directly from the certificates in the
 * configured SamlSpOptions.
 */
using Microsoft.IdentityModel.Tokens;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services
{
    public class SamlOptionsKeyService : ISamlKeyService
    {
        private readonly SamlSpOptions options;

        public SamlOptionsKeyService(SamlSpOptions options)
        {
            this.options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public Task<SigningCredentials> GetSigningCredentials()
        {
            // With no signing certificate the result is null credentials, unless
            // AuthenticationRequestsSigned is set, in which case this throws.
            if (options.SigningCertificate == null)
            {
                if (options.AuthenticationRequestsSigned)
                {
                    throw new SigningKeyException("Saml options missing SigningCertificate");
                }
                return Task.FromResult<SigningCredentials>(null);
            }

            // A certificate without its private key cannot sign, so it is rejected instead of
            // returned.
            if (!options.SigningCertificate.HasPrivateKey)
            {
                throw new SigningKeyException("Invalid signing credentials. Must have a private key.");
            }

            var result = new X509SigningCredentials(options.SigningCertificate, options.SigningOptions.SignatureAlgorithm);
            return Task.FromResult<SigningCredentials>(result);
        }

        public Task<IEnumerable<SamlSecurityKey>> GetValidationKeys()
        {
            // Every validation certificate gets the same configured signature algorithm; a null
            // list yields an empty list, so the result is never null.
            var result =
                options.ValidationCertificates?.Select(x => new SamlSecurityKey(new X509SecurityKey(x), options.SigningOptions.SignatureAlgorithm)).ToList() ??
                new List<SamlSecurityKey>();

            return Task.FromResult<IEnumerable<SamlSecurityKey>>(result);
        }
    }
}
