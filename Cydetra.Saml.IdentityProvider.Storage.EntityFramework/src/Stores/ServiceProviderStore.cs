/*
 * Reads service provider configuration through ISamlConfigurationDbContext and returns it as
 * Cydetra.Saml models via the ServiceProviderMappers extensions. The entity ID lookup and the
 * IdP-initiated listing eagerly load every child collection the mapper reads, while the entity ID
 * listing reads only that one column.
 */
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Stores
{
    public class ServiceProviderStore : IServiceProviderStore
    {
        private readonly ISamlConfigurationDbContext context;
        public ServiceProviderStore(ISamlConfigurationDbContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task<ServiceProvider> FindServiceProviderByEntityId(string entityId)
        {
            if (string.IsNullOrWhiteSpace(entityId)) throw new ArgumentException("Value cannot be null or whitespace.", nameof(entityId));

            // Each Include loads one child collection in the same query so the mapper copies real
            // rows; without them these collections are not fetched here. No match gives null, and
            // if several rows share an entity ID the first one returned is used.
            var serviceProvider = await context.ServiceProviders.Include(x => x.SigningCertificates)
                .Include(x => x.AssertionConsumerServices)
                .Include(x => x.SingleLogoutServices)
                .Include(x => x.ArtifactResolutionServices)
                .Include(x => x.ClaimsMapping)
                .FirstOrDefaultAsync(x => x.EntityId == entityId);

            return serviceProvider?.ToModel();
        }

        public async Task<IEnumerable<ServiceProvider>> GetIdpInitiatedCompatibleSsoServiceProviders()
        {
            var serviceProviders = await context.ServiceProviders.Include(x => x.SigningCertificates)
                .Include(x => x.AssertionConsumerServices)
                .Include(x => x.SingleLogoutServices)
                .Include(x => x.ArtifactResolutionServices)
                .Include(x => x.ClaimsMapping)
                .Where(x => x.AllowIdpInitiatedSso)
                .ToListAsync();

            // The projection is deferred, so mapping runs when the caller enumerates, and each
            // enumeration builds new model and certificate objects.
            return serviceProviders.Select(x => x.ToModel());
        }

        public async Task<IEnumerable<string>> GetAllEntityIds()
        {
            return await context.ServiceProviders.Select(x => x.EntityId).ToListAsync();
        }
    }
}
