/*
 * Results the SAML generators return, each able to write itself to an ASP.NET Core HTTP response.
 * The base type holds the message, the relay state and the error fields; the POST variant writes
 * no-cache and CSP headers and then form HTML, the redirect variant issues a redirect to the
 * destination with its query string, and the SOAP variant writes an XML body. An error result has
 * no HTML or query string, so its SetResponse throws, and callers check IsError first.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Generators;

public abstract class GeneratedMessage
{
    public SamlMessage? Message { get; set; }
    public virtual string? RelayState { get; set; }
    public string? DestinationEntityId { get; set; }
    public string? Error { get; set; }
    public string? ErrorDescription { get; set; }
    /// <summary>
    /// Only Error counts; an ErrorDescription without an Error does not make the result an error.
    /// </summary>
    public bool IsError => !string.IsNullOrWhiteSpace(Error);

    /// <summary>
    /// The POST and redirect variants require destination, while the SOAP variant ignores it.
    /// </summary>
    public abstract Task SetResponse(HttpContext context, string? destination = null);
}

public class GeneratedPostMessage : GeneratedMessage
{
    /// <summary>
    /// Hash of the auto-submit script allowed by the form post Content-Security-Policy headers.
    /// </summary>
    private const string AutoSubmitScriptHash = "sha256-orD0/VhH8hLqrLxKHD/HUEMdwqX6/0ve7c5hspX5VJ8=";

    public string? FormPostHtml { get; set; }
    public SamlCspOptions? CspOptions { get; set; }

    public override async Task SetResponse(HttpContext context, string? destination = null)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }
        if (string.IsNullOrWhiteSpace(destination))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(destination));
        }
        if (FormPostHtml == null)
        {
            throw new ArgumentNullException(nameof(FormPostHtml));
        }

        // The CSP headers allow the destination's origin as the form target together with the
        // auto-submit script hash.
        context.Response.AddNoCacheHeaders();
        context.Response.AddFormPostCspHeaders(CspOptions, destination.GetOrigin(), AutoSubmitScriptHash);

        await context.Response.WriteHtml(FormPostHtml);
    }
}

public class GeneratedRedirectMessage : GeneratedMessage
{
    public string? QueryString { get; set; }

    public override Task SetResponse(HttpContext context, string? destination = null)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }
        if (string.IsNullOrWhiteSpace(destination))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(destination));
        }
        if (QueryString == null)
        {
            throw new ArgumentNullException(nameof(QueryString));
        }

        // The redirect is temporary (permanent is false), and the trailing slash is removed first,
        // so a destination ending in /acs/ becomes /acs? followed by the query string.
        context.Response.Redirect(destination.RemoveTrailingSlash() + "?" + QueryString, false);

        // Setting the redirect is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }
}

public class GeneratedSoapMessage : GeneratedMessage
{
    public string? SoapMessage { get; set; }

    /// <summary>
    /// SOAP carries no relay state, so any read of RelayState, including through a GeneratedMessage
    /// reference, throws.
    /// </summary>
    public override string? RelayState => throw new SamlNotSupportedException();

    public override async Task SetResponse(HttpContext context, string? destination = null)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }
        // A blank body is rejected before any header is written.
        if (string.IsNullOrWhiteSpace(SoapMessage))
        {
            throw new ArgumentNullException(nameof(SoapMessage));
        }

        context.Response.ContentType = "text/xml";
        await context.Response.WriteAsync(SoapMessage);
    }
}
