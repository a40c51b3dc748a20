namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// The bindings an identity provider endpoint can use.
    /// </summary>
    public enum SamlBindingTypes
    {
        HttpRedirect,
        HttpPost,
        Soap,
        HttpArtifact
    }
}
