/*
 * Base for artifact binding requests, holding a required artifact string and an optional relay
 * state. A null or whitespace artifact is rejected.
 */
namespace Cydetra.Saml.Services;

public abstract class ArtifactBindingRequest
{
    protected ArtifactBindingRequest(string artifact, string? relayState = null)
    {
        if (string.IsNullOrWhiteSpace( artifact ))
        {
            throw new ArgumentNullException( nameof( artifact ) );
        }

        Artifact = artifact;
        RelayState = relayState;
    }

    public string Artifact { get; }
    public string? RelayState { get; }
}
