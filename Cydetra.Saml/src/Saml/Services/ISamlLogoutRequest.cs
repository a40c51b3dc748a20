namespace Cydetra.Saml.Services;

/// <summary>
/// A logout the host started: who asked for it and which service providers share the session.
/// </summary>
public interface ISamlLogoutRequest
{
    string RequestingServiceProviderId { get; }
    IEnumerable<string> ServiceProviderIds { get; }
    string SubjectId { get; }
    string SessionId { get; }
}
