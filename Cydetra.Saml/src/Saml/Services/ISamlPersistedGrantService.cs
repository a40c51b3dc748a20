using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Services;

/// <summary>
/// Keeps the identity provider's state between requests: sign-on requests waiting for the user to
/// sign in, and logouts in progress.
/// </summary>
public interface ISamlPersistedGrantService
{
    /// <summary>
    /// Returns the key the request can be read back by.
    /// </summary>
    Task<string> StoreSignOnRequest(ValidatedSamlMessage request);

    /// <summary>
    /// Null for an unknown or expired key.
    /// </summary>
    Task<ValidatedSamlMessage> GetSignOnRequest(string key);

    Task StoreSloState(string key, SamlIterativeSloData data);

    /// <summary>
    /// Reads and removes the state; null for an unknown or expired key.
    /// </summary>
    Task<SamlIterativeSloData> TakeSloState(string key);

    Task Remove(string key);
}
