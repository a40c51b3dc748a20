/*
 * Extends the single sign-on descriptor with identity provider data: whether authentication
 * requests must be signed, the sign-on endpoints and the attributes offered.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.IdentityModel.Metadata
{
    public class IdentityProviderSingleSignOnDescriptor : SingleSignOnDescriptor
    {
        public bool WantAuthenticationRequestsSigned { get; set; }
        /// <summary>
        /// Both lists start empty, have no setter and are never null.
        /// </summary>
        public ICollection<ProtocolEndpoint> SingleSignOnServices { get; } = new Collection<ProtocolEndpoint>();
        public ICollection<Saml2Attribute> SupportedAttributes { get; } = new Collection<Saml2Attribute>();

        public IdentityProviderSingleSignOnDescriptor()
        {
        }
    }
}
