/*
 * Lets a caller pass per-challenge SAML settings through the Parameters dictionary of
 * AuthenticationProperties: allowed identity providers, a forced re-authentication flag and a
 * subject. GetSamlSpOptions reads the same three keys, so values set here override the scheme
 * options for that challenge only.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.IdentityModel.Tokens.Saml2;
using System.Collections.Generic;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class SamlChallengeProperties : AuthenticationProperties
    {
        public SamlChallengeProperties() : base()
        {
        }

        public SamlChallengeProperties(IDictionary<string, string> items) : base(items)
        {
        }

        public SamlChallengeProperties(IDictionary<string, string> items, IDictionary<string, object> parameters) : base(items, parameters)
        {
        }

        /// <summary>
        /// Each key is the name of its property, such as "AllowedIdPs".
        /// </summary>
        public static readonly string AllowedIdPsKey = nameof(AllowedIdPs);

        public ICollection<string> AllowedIdPs
        {
            get => GetParameter<ICollection<string>>(AllowedIdPsKey);
            set => SetParameter(AllowedIdPsKey, value);
        }

        public static readonly string ForceAuthenticationKey = nameof(ForceAuthentication);

        public bool? ForceAuthentication
        {
            get => GetParameter<bool?>(ForceAuthenticationKey);
            set => SetParameter(ForceAuthenticationKey, value);
        }

        public static readonly string SubjectKey = nameof(Subject);

        public Saml2Subject Subject
        {
            get => GetParameter<Saml2Subject>(SubjectKey);
            set => SetParameter(SubjectKey, value);
        }
    }
}
