using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// What every role of an entity shares: the protocols it supports and its keys.
    /// </summary>
    public abstract class RoleDescriptor
    {
        public ICollection<Uri> ProtocolsSupported { get; } = new Collection<Uri>();
        public ICollection<KeyDescriptor> Keys { get; } = new Collection<KeyDescriptor>();
    }
}
