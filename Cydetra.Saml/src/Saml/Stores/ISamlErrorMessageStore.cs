using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Keeps an error for the host's error page and gives the id the page reads it back by.
/// </summary>
public interface ISamlErrorMessageStore
{
    Task<string> Store(SamlErrorMessage errorMessage);
}
