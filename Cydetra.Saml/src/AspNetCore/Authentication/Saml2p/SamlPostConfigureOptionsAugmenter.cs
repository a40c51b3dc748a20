/*
 * Wraps a delegate that edits Saml2pAuthenticationOptions, which post-configuration applies before
 * filling in defaults. A null delegate or null options makes AugmentOptions do nothing.
 */
using System;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class SamlPostConfigureOptionsAugmenter : ISamlPostConfigureOptionsAugmenter
    {
        private readonly Action<Saml2pAuthenticationOptions> augmenter;

        public SamlPostConfigureOptionsAugmenter(Action<Saml2pAuthenticationOptions> augmenter)
        {
            this.augmenter = augmenter;
        }
        public void AugmentOptions(Saml2pAuthenticationOptions options)
        {
            if (options != null)
            {
                augmenter?.Invoke(options);
            }
        }
    }
}
