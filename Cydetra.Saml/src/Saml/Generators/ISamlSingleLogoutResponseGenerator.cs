namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates LogoutResponses.
/// </summary>
public interface ISamlSingleLogoutResponseGenerator : ISamlResponseGenerator
{
}
