namespace Cydetra.Saml.Services;

/// <summary>
/// Checks a RelayState value against the known values.
/// </summary>
public interface ISamlRelayStateValidator
{
    Task<bool> Validate(string relayState, ICollection<string> knownValues);
}
