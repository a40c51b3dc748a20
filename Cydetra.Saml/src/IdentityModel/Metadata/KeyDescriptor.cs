/*
 * Pairs key information with its use and a list of encryption methods. The list starts empty, has
 * no setter and is never null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.IdentityModel.Xml;

namespace Cydetra.IdentityModel.Metadata
{
    public class KeyDescriptor
    {
        public KeyInfo KeyInfo { get; set; }
        public KeyType Use { get; set; }
        public ICollection<EncryptionMethod> EncryptionMethods { get; } = new Collection<EncryptionMethod>();
        public KeyDescriptor()
        {
        }

        public KeyDescriptor(KeyInfo keyInfo)
        {
            KeyInfo = keyInfo;
        }
    }
}
