/*
 * Bundles the raw inputs of a received SAML message before any validation, so they can be handed
 * to the code that builds the validation context.
 */
using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

public class UnvalidatedSamlMessage
{
        public NameValueCollection Parameters { get; init; }
        
        public string BindingType { get; init; }

        public string RawUrl { get; init; }

        public string EntityId { get; init; }

        public ClaimsPrincipal Subject { get; init; }

        public SamlOptions SamlOptions { get; init; }
        /// <summary>
        /// Unlike the other members, this property can be set after construction.
        /// </summary>
        public IdentityProvider IdentityProvider { get; set; }
}
