/*
 * An endpoint with a fixed index and an optional IsDefault flag. IndexedCollectionWithDefault
 * prefers true, then null, when it picks a default.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class IndexedEndpoint : ProtocolEndpoint, IIndexedEntryWithDefault
    {
        public int Index { get; }
        public bool? IsDefault { get; set; }

        public IndexedEndpoint(int index, Uri binding, Uri location) : base(binding, location)
        {
            Index = index;
        }
    }
}
