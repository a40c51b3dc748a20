/*
 * Copies the string settings of AuthenticationSchemeOptions into a plain object that JSON can
 * round-trip, and copies them back onto a live options object. When copying back, a target value
 * is overwritten only where the stored value is non-null, so members missing from the JSON keep
 * the target's current values.
 */
using Microsoft.AspNetCore.Authentication;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities
{
    public class AuthenticationSchemeOptionsLite
    {
        public AuthenticationSchemeOptionsLite()
        {
        }

        /// <summary>
        /// The source must not be null, because each line reads a member of it.
        /// </summary>
        public AuthenticationSchemeOptionsLite(AuthenticationSchemeOptions options)
        {
            this.ClaimsIssuer = options.ClaimsIssuer;
            this.ForwardDefault = options.ForwardDefault;
            this.ForwardAuthenticate = options.ForwardAuthenticate;
            this.ForwardChallenge = options.ForwardChallenge;
            this.ForwardForbid = options.ForwardForbid;
            this.ForwardSignIn = options.ForwardSignIn;
            this.ForwardSignOut = options.ForwardSignOut;
        }

        public string ClaimsIssuer { get; set; }

        public string ForwardDefault { get; set; }

        public string ForwardAuthenticate { get; set; }

        public string ForwardChallenge { get; set; }

        public string ForwardForbid { get; set; }

        public string ForwardSignIn { get; set; }

        public string ForwardSignOut { get; set; }

        public void ToOptions(AuthenticationSchemeOptions options)
        {
            // A null target is ignored silently.
            if (options == null) return;

            // Example: stored null and target "a" leaves "a", while stored "b" replaces it; an
            // empty string is not null, so it overwrites.
            options.ClaimsIssuer = this.ClaimsIssuer ?? options.ClaimsIssuer;
            options.ForwardDefault = this.ForwardDefault ?? options.ForwardDefault;
            options.ForwardAuthenticate = this.ForwardAuthenticate ?? options.ForwardAuthenticate;
            options.ForwardChallenge = this.ForwardChallenge ?? options.ForwardChallenge;
            options.ForwardForbid = this.ForwardForbid ?? options.ForwardForbid;
            options.ForwardSignIn = this.ForwardSignIn ?? options.ForwardSignIn;
            options.ForwardSignOut = this.ForwardSignOut ?? options.ForwardSignOut;
        }
    }
}
