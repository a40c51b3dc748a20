/*
 * Gives every metadata descriptor a settable SigningCredentials property.
 */
using Microsoft.IdentityModel.Tokens;

namespace Cydetra.IdentityModel.Metadata
{
    public abstract class MetadataBase
    {
        public SigningCredentials SigningCredentials { get; set; }
    }
}
