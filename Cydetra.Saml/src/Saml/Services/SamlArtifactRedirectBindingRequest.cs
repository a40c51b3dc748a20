/*
 * Redirect-binding artifact request that passes the artifact and relay state to the base.
 */
namespace Cydetra.Saml.Services;

public class SamlArtifactRedirectBindingRequest : ArtifactBindingRequest
{
    public SamlArtifactRedirectBindingRequest(string artifact, string? relayState = null) : base(artifact, relayState)
    {
    }
}
