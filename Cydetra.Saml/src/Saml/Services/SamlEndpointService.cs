/*
 * Chooses a metadata Service endpoint for single logout, artifact resolution or assertion
 * consumption. Each public method returns null for a null or empty list. The SLO and ACS lookups
 * order endpoints by Index first, so every fallback that takes the first match prefers the lowest
 * index. The internal helpers return null when nothing matches, except the location lookup, which
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services
{
    public class SamlEndpointService : ISamlEndpointService
    {
        public Service GetSloEndpoint(IList<Service> endpoints)
        {
            if (endpoints == null || endpoints.Count == 0)
            {
                return null;
            }

            var sortedEndpoints = SortByIndex(endpoints);

            return GetDefaultSloEndpoint(sortedEndpoints);
        }

        public Service GetArsEndpoint(IList<Service> endpoints, int index)
        {
            if (endpoints == null || endpoints.Count == 0)
            {
                return null;
            }

            // Only SOAP-bound endpoints qualify here; they are not sorted, and an index with no
            // match gives null with no fallback.
            var arsEndpoints = endpoints.Where(x => x.Binding == "urn:oasis:names:tc:SAML:2.0:bindings:SOAP").ToList();

            if (arsEndpoints.Count == 0)
            {
                return null;
            }

            return GetEndpointByIndex(arsEndpoints, index);
        }

        public Service GetAcsEndpoint(
            IList<Service> endpoints, 
            Uri assertionConsumerServiceUrl = null, 
            string protocolBinding = null, 
            int? assertionConsumerServiceIndex = null)
        {
            if (endpoints == null || endpoints.Count == 0)
            {
                return null;
            }

            var sortedEndpoints = SortByIndex(endpoints);
            Service result = null;

            // Only one selector is used, tried in the order URL, binding, index; when a binding
            // and an index are both given, the index is ignored.
            if (assertionConsumerServiceUrl != null)
            {
                result = GetAcsEndpointByLocation(sortedEndpoints, assertionConsumerServiceUrl, protocolBinding);
            }
            else if (protocolBinding != null)
            {
                result = GetEndpointByBinding(sortedEndpoints, protocolBinding);
            }
            else if (assertionConsumerServiceIndex != null)
            {
                result = GetEndpointByIndex(sortedEndpoints, assertionConsumerServiceIndex.Value);
            }

            // A selector that found nothing falls back to the default. An unknown URL never
            // reaches this point, because it has already thrown.
            result = result ?? GetDefaultAcsEndpoint(sortedEndpoints);

            return result;
        }

        internal virtual Service GetAcsEndpointByLocation(IEnumerable<Service> endpoints, Uri assertionConsumerServiceUrl, string protocolBinding)
        {
            // Locations match only by exact, case-sensitive comparison with the URI's original
            // string, so a trailing slash or different casing fails.
            var acsServices = endpoints?.Where(x => assertionConsumerServiceUrl?.OriginalString == x.Location).ToList();
            if (acsServices == null || !acsServices.Any())
            {
                throw new ArgumentException("Invalid ACS URL requested.");
            }

            var requestedBinding = protocolBinding ?? "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
            return GetEndpointByBinding(acsServices, requestedBinding);
        }

        internal virtual Service GetEndpointByBinding(IEnumerable<Service> endpoints, string protocolBinding)
        {
            if (endpoints == null)
            {
                return null;
            }
            return endpoints.FirstOrDefault(x => x.Binding == protocolBinding);
        }

        internal virtual Service GetEndpointByIndex(IEnumerable<Service> endpoints, int index)
        {
            if (endpoints == null)
            {
                return null;
            }
            return endpoints.FirstOrDefault(x => x.Index == index);
        }

        /// <summary>
        /// Precedence is an IsDefault endpoint, then HTTP-POST, HTTP-Redirect, HTTP-Artifact, then
        /// the first entry. For example, with index 0 Redirect and index 1 POST and neither flagged
        /// default, the result is index 1.
        /// </summary>
        internal virtual Service GetDefaultAcsEndpoint(IList<Service> endpoints)
        {
            return
                endpoints?.FirstOrDefault(x => x.IsDefault) ??
                GetEndpointByBinding(endpoints, "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST") ??
                GetEndpointByBinding(endpoints, "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect") ??
                GetEndpointByBinding(endpoints, "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact") ??
                endpoints?.FirstOrDefault();
        }

        /// <summary>
        /// Same chain as the ACS default, but Redirect comes before POST, so the same example gives
        /// index 0.
        /// </summary>
        internal virtual Service GetDefaultSloEndpoint(IList<Service> endpoints)
        {
            return
                endpoints?.FirstOrDefault(x => x.IsDefault) ??
                GetEndpointByBinding(endpoints, "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect") ??
                GetEndpointByBinding(endpoints, "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST") ??
                GetEndpointByBinding(endpoints, "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact") ??
                endpoints?.FirstOrDefault();
        }

        /// <summary>
        /// OrderBy is stable, so endpoints sharing an Index keep their input order.
        /// </summary>
        internal virtual List<Service> SortByIndex(IEnumerable<Service> endpoints)
        {
            return endpoints == null ? null : endpoints.OrderBy(x => x.Index).ToList();
        }
    }
}
