/*
 * Extends the Entity Framework identity provider store so that stored providers of type "saml2p"
 * are returned as SAML dynamic provider models. All other types keep the base mapping.
 */
using Duende.IdentityServer.EntityFramework.Interfaces;
using Duende.IdentityServer.EntityFramework.Mappers;
using Duende.IdentityServer.EntityFramework.Stores;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;

namespace Cydetra.Saml.DuendeIdentityServer.EntityFramework.Stores
{
    public class SamlIdentityProviderStore : IdentityProviderStore
    {
        public SamlIdentityProviderStore(IConfigurationDbContext context, ILogger<IdentityProviderStore> logger, ICancellationTokenProvider cancellationTokenProvider)
            : base(context, logger, cancellationTokenProvider)
        {
        }

        protected override Duende.IdentityServer.Models.IdentityProvider MapIdp(Duende.IdentityServer.EntityFramework.Entities.IdentityProvider idp)
        {
            // The null-conditional check sends a null entity on to the base mapping instead of
            // throwing here. The match is exact and case-sensitive, so "SAML2P" also goes to the
            // base mapping.
            if(idp?.Type == "saml2p")
                return new SamlDynamicIdentityProvider(idp.ToModel());

            return base.MapIdp(idp);
        }
        
    }
}
