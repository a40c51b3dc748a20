/*
 * Produces SAML metadata text for an entity descriptor through its ToMetadata extension, rejecting
 * null and returning an already completed task.
 */
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services
{
    public class SamlMetadataSerializer : ISamlMetadataSerializer
    {
        public Task<string> Serialize(SamlEntityDescriptor descriptor)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException(nameof(descriptor));
            }

            var data = descriptor.ToMetadata();
            return Task.FromResult(data);
        }
    }
}
