/*
 * Groups entity descriptors and nested groups under an optional name, and inherits signing
 * credentials from the metadata base.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class EntitiesDescriptor : MetadataBase
    {
        public string Name { get; set; }
        
        public ICollection<EntityDescriptor> ChildEntities { get; } = new Collection<EntityDescriptor>();

        public ICollection<EntitiesDescriptor> ChildEntityGroups { get; } = new Collection<EntitiesDescriptor>();

        public EntitiesDescriptor()
        {
        }

        /// <summary>
        /// The caller's collection replaces the empty default and is kept by reference, so later
        /// changes by the caller show here. A null argument leaves ChildEntities null.
        /// </summary>
        public EntitiesDescriptor(ICollection<EntityDescriptor> entityList)
        {
            ChildEntities = entityList;
        }

        /// <summary>
        /// Same for the group list. ChildEntities keeps its new empty list.
        /// </summary>
        public EntitiesDescriptor(ICollection<EntitiesDescriptor> entityGroupList)
        {
            ChildEntityGroups = entityGroupList;
        }
    }
}
