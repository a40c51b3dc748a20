namespace Cydetra.Saml.Configuration;

/// <summary>
/// The host's base URL for the current request, and the issuer (entity id) of the identity provider.
/// </summary>
public interface ISamlPathConfiguration
{
    string RootUrl { get; }
    string IssuerUri { get; }
}
