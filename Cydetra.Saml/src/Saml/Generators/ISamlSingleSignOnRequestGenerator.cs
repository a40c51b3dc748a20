namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates AuthnRequests.
/// </summary>
public interface ISamlSingleSignOnRequestGenerator : ISamlRequestGenerator
{
}
