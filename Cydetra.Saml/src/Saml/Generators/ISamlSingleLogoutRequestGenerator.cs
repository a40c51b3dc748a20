namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates LogoutRequests.
/// </summary>
public interface ISamlSingleLogoutRequestGenerator : ISamlRequestGenerator
{
}
