using Microsoft.Net.Http.Headers;
using Cydetra.Saml;
using Cydetra.Saml.Extensions;
using System;
using System.Threading.Tasks;

namespace Microsoft.AspNetCore.Http;

internal static class SamlHttpResponseExtensions
{
    /// <summary>
    /// Local paths are resolved against rootUrl so the Location header is always absolute; any
    /// other url is passed through unchanged.
    /// </summary>
    public static void RedirectToAbsoluteUrl(this HttpResponse response, string url, string rootUrl)
    {
        if (url.IsLocalUrl())
        {
            // An app-relative "~/x" keeps only "/x", which then has its slash stripped, giving
            // rootUrl + "/" + "x".
            if (url.StartsWith("~/"))
            {
                url = url[1..]; // Remove ~
            }

            url = rootUrl.EnsureTrailingSlash() + url.RemoveLeadingSlash();
        }

        response.Redirect(url);
    }

    public static void AddNoCacheHeaders(this HttpResponse response)
    {
        // An existing Cache-Control is overwritten rather than appended to, so a cacheable
        // directive cannot survive alongside no-store.
        if (!response.Headers.ContainsKey(HeaderNames.CacheControl))
        {
            response.Headers.Append(HeaderNames.CacheControl, "no-store, no-cache, max-age=0");
        }
        else
        {
            response.Headers[HeaderNames.CacheControl] = "no-store, no-cache, max-age=0";
        }

        if (!response.Headers.ContainsKey(HeaderNames.Pragma))
        {
            response.Headers.Append(HeaderNames.Pragma, "no-cache");
        }
    }

    public static async Task WriteHtml(this HttpResponse response, string html)
    {
        response.ContentType = "text/html; charset=UTF-8";
        await response.WriteAsync(html, System.Text.Encoding.UTF8);
        // Flushing sends the page at once instead of leaving it buffered.
        await response.Body.FlushAsync();
    }

    public static void AddFormPostCspHeaders(this HttpResponse response, SamlCspOptions options, string origin, string autoSubmitScriptHash)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // Only level One adds 'unsafe-inline'; at other levels the empty string leaves just the
        // script hash allowed.
        var unsafeInline = options.Level == SamlCspLevel.One ? "'unsafe-inline'" : string.Empty;

        // frame-ancestors limits framing of the form-post page to the given origin, and
        // default-src 'none' blocks everything else.
        var cspHeader = $"default-src 'none'; frame-ancestors {origin}; script-src {unsafeInline} '{autoSubmitScriptHash}';";

        response.AddCspHeaders(cspHeader, options.AddDeprecatedHeader);
    }

    public static void AddCspHeaders(this HttpResponse response, string cspHeader, bool addDeprecatedHeader)
    {
        // A policy already set on the response wins; this one is then dropped, not merged.
        if (!response.Headers.ContainsKey(HeaderNames.ContentSecurityPolicy))
        {
            response.Headers.Append(HeaderNames.ContentSecurityPolicy, cspHeader);
        }

        if (addDeprecatedHeader && !response.Headers.ContainsKey("X-Content-Security-Policy"))
        {
            response.Headers.Append("X-Content-Security-Policy", cspHeader);
        }
    }
}
