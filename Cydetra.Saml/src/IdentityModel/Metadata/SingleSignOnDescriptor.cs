using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// The endpoints and name identifier formats shared by identity and service provider roles.
    /// </summary>
    public abstract class SingleSignOnDescriptor : RoleDescriptor
    {
        public IndexedCollectionWithDefault<IndexedEndpoint> ArtifactResolutionServices { get; } = new IndexedCollectionWithDefault<IndexedEndpoint>();
        public ICollection<ProtocolEndpoint> SingleLogoutServices { get; } = new Collection<ProtocolEndpoint>();
        public ICollection<Uri> NameIdentifierFormats { get; } = new Collection<Uri>();
    }
}
