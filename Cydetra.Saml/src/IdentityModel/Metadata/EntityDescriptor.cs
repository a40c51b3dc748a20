/*
 * Describes one metadata entity: its ID, roles, organization, contacts and a federation ID string,
 * plus inherited signing credentials.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class EntityDescriptor : MetadataBase
    {
        public EntityId EntityId { get; set; }
        /// <summary>
        /// The role and contact lists start empty and have no setter, so they are never null and
        /// are filled by adding.
        /// </summary>
        public ICollection<RoleDescriptor> RoleDescriptors { get; } = new Collection<RoleDescriptor>();
        public Organization Organization { get; set; }
        public ICollection<ContactPerson> Contacts { get; } = new Collection<ContactPerson>();
        public string FederationId { get; set; }

        public EntityDescriptor()
        {
        }

        public EntityDescriptor(EntityId entityId)
        {
            this.EntityId = entityId;
        }
    }
}
