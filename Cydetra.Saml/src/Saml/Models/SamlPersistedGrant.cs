namespace Cydetra.Saml.Models;

/// <summary>
/// State the identity provider keeps between requests (a sign-on request waiting for login, a
/// logout in progress), stored through the host's grant store.
/// </summary>
public class SamlPersistedGrant
{
    public string Key { get; set; }

    /// <summary>
    /// What the grant holds, for example "saml_sso_request" or "saml_slo_state".
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// The service provider the grant concerns.
    /// </summary>
    public string EntityId { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime? Expiration { get; set; }

    /// <summary>
    /// The state itself, as JSON.
    /// </summary>
    public string Data { get; set; }
}
