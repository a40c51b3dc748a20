/*
 * Entity descriptor extended with an optional ValidUntil time and a CacheDuration kept as unparsed
 * text.
 */
using System;
using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Models
{
    public class SamlEntityDescriptor : EntityDescriptor
    {
        public DateTime? ValidUntil { get; set; }

        public string CacheDuration { get; set; }

        public SamlEntityDescriptor()
        {
        }
    }
}
