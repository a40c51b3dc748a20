namespace Cydetra.Saml;

/// <summary>
/// Element names of the SAML protocol messages.
/// </summary>
public static class SamlMessageType
{
    public const string Response = "Response";
    public const string LogoutRequest = "LogoutRequest";
    public const string LogoutResponse = "LogoutResponse";
    public const string ArtifactResolve = "ArtifactResolve";
    public const string ArtifactResponse = "ArtifactResponse";
}
