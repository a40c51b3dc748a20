namespace Cydetra.Saml.Models;

/// <summary>
/// An error shown on the host's error page.
/// </summary>
public class SamlErrorMessage
{
    public string RequestId { get; set; }
    public string Error { get; set; }
    public string ErrorDescription { get; set; }
}
