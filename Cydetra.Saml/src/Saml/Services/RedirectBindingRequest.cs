namespace Cydetra.Saml.Services;

/// <summary>
/// This is used by the redirect query-string builder, which deflates the message.
/// </summary>
public class RedirectBindingRequest : BindingRequest
{
    // this is all the inherited type already does, but this makes it easier to reading
    // The receiving party uses a URL query string and the HTTP redirect binding to deliver a message
}
