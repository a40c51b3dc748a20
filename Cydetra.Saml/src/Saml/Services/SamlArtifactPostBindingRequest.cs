/*
 * Artifact request for the POST binding, which also needs a destination. The base checks run
 * first, and then a null or whitespace destination throws ArgumentNullException.
 */
namespace Cydetra.Saml.Services;

public class SamlArtifactPostBindingRequest : ArtifactBindingRequest
{
    public SamlArtifactPostBindingRequest(string artifact, string destination, string? relayState = null) : base(
        artifact,
        relayState )
    {
        if (string.IsNullOrWhiteSpace( destination ))
        {
            throw new ArgumentNullException( nameof( destination ) );
        }

        Destination = destination;
    }

    public string Destination { get; }
}
