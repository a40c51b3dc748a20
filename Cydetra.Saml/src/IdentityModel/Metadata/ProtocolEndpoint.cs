using System;

namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// A SAML endpoint: the binding it speaks and where it listens.
    /// </summary>
    public class ProtocolEndpoint
    {
        public Uri Binding { get; set; }
        public Uri Location { get; set; }

        public ProtocolEndpoint(Uri binding, Uri location)
        {
            Binding = binding;
            Location = location;
        }
    }
}
