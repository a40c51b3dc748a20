using Cydetra.Saml.Configuration;

namespace Cydetra.AspNetCore.Authentication.Saml2p;

/// <summary>
/// Creates a service bound to one scheme's SAML options.
/// </summary>
public interface ISamlFactory<out T>
{
    T Create(SamlSpOptions options);
}
