/*
 * Holds one endpoint address as an absolute Uri, plus a list of XML detail elements that starts
 * empty and cannot be replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace Cydetra.IdentityModel.Metadata
{
    public class EndpointReference
    {
        public Uri Uri { get; }
        public ICollection<XmlElement> Details { get; } = new Collection<XmlElement>();

        public EndpointReference(string uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // Parsing here means a malformed string fails with UriFormatException before the
            // absolute check runs.
            Uri = new Uri(uri);
            if (!Uri.IsAbsoluteUri)
            {
                throw new ArgumentException("Must be an absolute URI" , nameof(uri));
            }
        }
    }
}
