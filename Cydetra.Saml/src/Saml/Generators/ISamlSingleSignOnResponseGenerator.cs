namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates the SAML Response with the assertion about the signed-in user.
/// </summary>
public interface ISamlSingleSignOnResponseGenerator : ISamlResponseGenerator
{
}
