/*
 * Identifies the signed-in user for SAML name-ID handling. GetCurrentUser authenticates the
 * current HTTP request under a given scheme through the injected IHttpContextAccessor. It then
 * builds a Saml2NameIdentifier from the first claim of the chosen type; the overload that takes a
 * principal skips authentication. IsCurrentUser compares a requested subject with the current one
 * and applies a special rule for the email format.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services
{
    public class SamlNameIdService : ISamlNameIdService
    {
        private readonly IHttpContextAccessor httpContextAccessor;

        public SamlNameIdService(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }

        /// <summary>
        /// Compares the current subject with the requested one; for the email format, the user's
        /// email claim replaces the current subject when present.
        /// </summary>
        public bool IsCurrentUser(string currentSubjectId, string requestedSubjectId, IList<Claim> userClaims, string format = null)
        {
            if (userClaims == null) throw new ArgumentNullException(nameof(userClaims));
            // Blank or whitespace-only subjects are rejected with ArgumentNullException, not
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(currentSubjectId)) throw new ArgumentNullException(nameof(currentSubjectId));
            if (string.IsNullOrWhiteSpace(requestedSubjectId)) throw new ArgumentNullException(nameof(requestedSubjectId));

            // for email, have a special check
            if (format == "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress")
            {
                // The short "email" claim type is tried before the ClaimTypes.Email URI. All
                // comparisons here are ordinal and case-sensitive, so addresses that differ only
                // in case do not match.
                var email = userClaims.FirstOrDefault(x => x.Type == "email")?.Value;
                if (email == null)
                {
                    // backwards compatibility
                    email = userClaims.FirstOrDefault(x => x.Type == ClaimTypes.Email)?.Value;
                }

                // if email claim set, return result
                if (!string.IsNullOrWhiteSpace(email))
                {
                    // A non-blank email claim stands for the user; currentSubjectId is then ignored.
                    return requestedSubjectId == email;
                }
            }

            // Reached for any other format, or for the email format when no non-blank email claim
            // exists.
            return currentSubjectId == requestedSubjectId;
        }

        public async Task<Saml2NameIdentifier> GetCurrentUser(string authenticationScheme, string nameIdClaimType)
        {
            if (string.IsNullOrWhiteSpace(authenticationScheme)) throw new ArgumentNullException(nameof(authenticationScheme));
            if (string.IsNullOrWhiteSpace(nameIdClaimType)) throw new ArgumentNullException(nameof(nameIdClaimType));

            var principal = await GetClaimsPrincipal(authenticationScheme);
            // When authentication fails or produces no result, Principal is null, and this becomes
            // InvalidOperationException naming the scheme.
            if (principal == null) throw new InvalidOperationException($"No authenticated user. Scheme: '{authenticationScheme}'");

            return await GetCurrentUser(principal, nameIdClaimType);
        }

        public Task<Saml2NameIdentifier> GetCurrentUser(ClaimsPrincipal principal, string nameIdClaimType)
        {
            if (principal == null) throw new ArgumentNullException(nameof(principal));
            if (string.IsNullOrWhiteSpace(nameIdClaimType)) throw new ArgumentNullException(nameof(nameIdClaimType));

            // FindFirst takes the first claim of that type, and the identifier carries only its
            // value, with no format set.
            var nameClaim = principal.FindFirst(nameIdClaimType);
            if (nameClaim?.Value == null) throw new InvalidOperationException($"User does not have a claim with type '{nameIdClaimType}'");

            return Task.FromResult(new Saml2NameIdentifier(nameClaim.Value));
        }

        internal virtual async Task<ClaimsPrincipal> GetClaimsPrincipal(string authenticationScheme)
        {
            // Runs the scheme's authentication against the current request's HttpContext and
            // yields null when the result has no principal.
            var user = await httpContextAccessor.HttpContext.AuthenticateAsync(authenticationScheme);
            return user?.Principal;
        }
    }
}
