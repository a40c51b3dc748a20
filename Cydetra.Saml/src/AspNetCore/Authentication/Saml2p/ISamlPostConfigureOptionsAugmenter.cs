namespace Cydetra.AspNetCore.Authentication.Saml2p;

/// <summary>
/// Adds settings to a scheme's options before they are post-configured.
/// </summary>
public interface ISamlPostConfigureOptionsAugmenter
{
    void AugmentOptions(Saml2pAuthenticationOptions options);
}
