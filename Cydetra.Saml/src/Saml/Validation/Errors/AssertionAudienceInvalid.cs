/*
 * Validation error for an assertion whose audience restrictions do not name the service provider's
 * entity ID. The message lists the expected ID and every audience that was received.
 */
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.Saml.Validation.Errors
{
    public class AssertionAudienceInvalid : AssertionValidatorError
    {
        private const string errorType = "AssertionAudienceInvalid";
        public AssertionAudienceInvalid(Type validator, string serviceProviderEntityId, ICollection<Saml2AudienceRestriction> conditionsAudienceRestrictions)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(conditionsAudienceRestrictions, serviceProviderEntityId)) { }
        /// <summary>
        /// Audiences from all restrictions are flattened into one list. For example, restrictions
        /// [a, b] and [c] give "a, b, c", and an empty collection leaves that part of the message
        /// blank.
        /// </summary>
        private static string GetErrorMessage(ICollection<Saml2AudienceRestriction> conditionsAudienceRestrictions, string serviceProviderEntityId)
            => $"SAMLResponse contains incorrect audience restriction.\n" +
                $"Expected Audience Constraint to contain {serviceProviderEntityId}\n" +
                $"Received Audience Constraints {string.Join(", ", conditionsAudienceRestrictions.SelectMany(x => x.Audiences))}";
    }
}
