/*
 * Names one encryption algorithm by URI, which must be non-null at construction.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class EncryptionMethod
    {
        public EncryptionMethod(Uri algorithm)
        {
            Algorithm = algorithm ?? throw new ArgumentNullException(nameof(algorithm));
        }

        public Uri Algorithm { get; set; }
    }
}
