namespace Cydetra.Saml.Events;

/// <summary>
/// Passes SAML events to the host's event system.
/// </summary>
public interface ISamlEventService
{
    Task RaiseAsync(SamlEvent evt);
}
