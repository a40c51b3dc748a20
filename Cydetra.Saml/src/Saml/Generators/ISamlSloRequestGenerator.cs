using Cydetra.Saml.Models;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates the LogoutRequest the identity provider sends to a service provider.
/// </summary>
public interface ISamlSloRequestGenerator
{
    Task<GeneratedMessage> CreateLogoutRequest(string issuer, Service destination, string nameId);
}
