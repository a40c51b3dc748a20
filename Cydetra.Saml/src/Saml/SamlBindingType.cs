namespace Cydetra.Saml;

/// <summary>
/// Binding URIs compared with a received message's binding.
/// </summary>
public static class SamlBindingType
{
    public const string Artifact = SamlConstants.BindingUris.HttpArtifact;
}
