namespace Cydetra.Saml.Models;

/// <summary>
/// The host's record of a logout: who asked for it and which service providers share the session.
/// </summary>
public class SamlLogoutMessage
{
    public string RequestingServiceProviderId { get; set; }
    public IEnumerable<string> ServiceProviderIds { get; set; }
    public string SubjectId { get; set; }
}

/// <summary>
/// The outcome of storing a logout message: its id, or the error that prevented it.
/// </summary>
public class SamlLogoutMessageStoreResult
{
    private SamlLogoutMessageStoreResult()
    {
    }

    public bool IsError { get; private set; }
    public string ErrorCode { get; private set; }
    public string ErrorDescription { get; private set; }

    /// <summary>
    /// Null when there was nothing to record.
    /// </summary>
    public string LogoutId { get; private set; }

    public static SamlLogoutMessageStoreResult Error(string error, string errorDescription)
    {
        return new SamlLogoutMessageStoreResult { IsError = true, ErrorCode = error, ErrorDescription = errorDescription };
    }

    public static SamlLogoutMessageStoreResult Success(string logoutId)
    {
        return new SamlLogoutMessageStoreResult { LogoutId = logoutId };
    }
}
