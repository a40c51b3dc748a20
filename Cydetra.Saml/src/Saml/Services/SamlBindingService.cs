/*
 * Builds outgoing SAML messages in three transport forms: a redirect query string, an
 * auto-submitting HTML form and a SOAP envelope. The redirect and POST bindings each have two
 * overloads, one for a full XML message and one for an artifact. The artifact overloads never sign
 * and finish synchronously through Task.FromResult. Signing goes to the injected signing service:
 * for redirect, the finished query string is signed and the signature appended, while for POST and
 * SOAP an XML signature is inserted into the message element before it is serialized.
 */
using System.Net;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using Cydetra.Saml.Exceptions;

using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Services;

public class SamlBindingService : ISamlBindingService
{
    private readonly ISamlSigningService signingService;
    private readonly ILogger<ISamlBindingService> logger;

    /// <summary>
    /// Both dependencies are required, and a null for either throws at construction.
    /// </summary>
    public SamlBindingService(ISamlSigningService signingService, ILogger<ISamlBindingService> logger)
    {
        this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<string> CreateRedirectBindingQueryString(RedirectBindingRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException( nameof( request ) );
        }

        logger.LogDebug( "Creating SAML redirect binding query string." );
        string queryString;
        using (var compressedStream = new MemoryStream())
        {
            using (var deflateStream = new DeflateStream( compressedStream, CompressionMode.Compress ))
            {
                using (var compressedWriter = new StreamWriter( deflateStream ))
                {
                    // Disposing the writer flushes and closes the deflate stream, which must
                    // happen before ToArray or the compressed data is incomplete.
                    await compressedWriter.WriteAsync(request.Message.OuterXml);
                }

                // ToArray still works after disposing the writer has closed the memory stream, so
                // the compressed bytes can be read here. Base64 characters such as '+', '/' and
                // '=' are then URL-encoded, for example "+" becomes "%2B".
                string messageData = WebUtility.UrlEncode( Convert.ToBase64String(
                    compressedStream.ToArray() ) );
                
                // The parameter name is used unescaped, so it must already be query-safe.
                queryString = $"{request.MessageParameter}={messageData}";
            }
        }

        // A RelayState that is null, empty or whitespace is left out entirely. Otherwise it is
        // percent-encoded, so "a b" becomes "a%20b".
        if (!string.IsNullOrWhiteSpace( request.RelayState ))
        {
            string relayData = Uri.EscapeDataString( request.RelayState );
            queryString += "&RelayState=" + relayData;
        }

        // When signing is required, SignatureAlgorithm and SigningCertificate are expected to be
        // set, because the null-forgiving operator is used on both.
        if (request.RequiresSigning)
        {
            // The signature covers the message, RelayState and SigAlg in exactly this order, so
            // nothing may be appended before Signature.
            string sigAlgData = Uri.EscapeDataString(request.SignatureAlgorithm!);
            queryString += "&SigAlg=" + sigAlgData ;

            // The string passed for signing has no leading '?', and it holds only the message
            // parameter plus the optional RelayState and SigAlg.
            string signature = await signingService.CreateRedirectBindingSignature(queryString, request.SigningCertificate!, request.SigningOptions);

            // The returned signature is appended without further escaping.
            queryString += "&Signature=" + signature;
        }

        // The result is only the query part without '?', so the caller must join it to the
        // destination URL.
        return queryString;
    }

    public Task<string> CreateRedirectBindingQueryString(SamlArtifactRedirectBindingRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException( nameof( request ) );
        }

        logger.LogDebug( "Creating SAML redirect binding query string for an artifact request." );

        // EscapeDataString turns base64 characters into escapes, for example "ab+/=" becomes
        // "ab%2B%2F%3D".
        string artData = Uri.EscapeDataString( request.Artifact );
        // Artifact requests are never signed or compressed.
        string queryString = "SAMLart=" + artData;

        if (!string.IsNullOrWhiteSpace( request.RelayState ))
        {
            string relayData = Uri.EscapeDataString( request.RelayState );
            queryString += "&RelayState=" + relayData;
        }

        return Task.FromResult( queryString );
    }

    public async Task<string> CreatePostBindingHtml(PostBindingRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException( nameof( request ) );
        }

        logger.LogDebug( "Creating SAML post binding HTML." );
        // As with redirect, the certificate is assumed non-null whenever RequiresSigning is true.
        if (request.RequiresSigning)
        {
            // The message is signed in place before serialization, so the request's XmlElement is
            // changed.
            var signature = await signingService.CreateXmlSignature(request.Message, request.SigningCertificate!, request.SigningOptions);

            request.Message.SignMessage( signature );
        }

        // HtmlEncode also encodes apostrophes, which keeps the destination from closing the
        // single-quoted action attribute.
        string html =
            ("<html><head><meta http-equiv='X-UA-Compatible' content='IE=edge' /><base target='_self'/><title>Working...</title></head>" +
            "<body><form action='{uri}' method='post'>{input}" +
            "<noscript><p><strong>Note:</strong> Since your browser does not support JavaScript,you must press " +
            "the Continue button once to proceed.</p><input type='submit' value='Continue'/></noscript></form>" +
            "<script>window.addEventListener('load', function(){document.forms[0].submit();});</script></body></html>")
            .Replace("{uri}", WebUtility.HtmlEncode(request.Destination));

        // Post binding uses plain base64 without deflate, unlike redirect binding. Base64 text
        // needs no HTML encoding.
        string messageInput = Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Message.OuterXml));

        // Both hidden inputs are built here and then placed into the {input} slot in a single
        // step.
        var formInputs = new StringBuilder();
        // The base64 value is inserted after the template Replace calls, so a literal "{input}" in
        // the destination would also be substituted.
        formInputs.AppendFormat(@"<input type='hidden' name='{0}' value='{1}'/>", WebUtility.HtmlEncode(request.MessageParameter!), messageInput);

        // The RelayState input is added only when it has content, on its own line after the
        // message input.
        if (!string.IsNullOrWhiteSpace(request.RelayState))
        {
            formInputs.AppendLine();
            formInputs.AppendFormat(@"<input type='hidden' name='{0}' value='{1}'/>", "RelayState", WebUtility.HtmlEncode(request.RelayState));
        }

        // The result is a complete page whose script submits the form on load, while the noscript
        // button covers browsers without JavaScript.
        html = html.Replace("{input}", formInputs.ToString());
        return html;
    }

    public Task<string> CreatePostBindingHtml(SamlArtifactPostBindingRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException( nameof( request ) );
        }

        logger.LogDebug( "Creating SAML post binding HTML for an artifact request." );

        // This template is a duplicate of the one in the message overload, so a change to either
        // copy must be made in both.
        string html =
            ("<html><head><meta http-equiv='X-UA-Compatible' content='IE=edge' /><base target='_self'/><title>Working...</title></head>" +
            "<body><form action='{uri}' method='post'>{input}" +
            "<noscript><p><strong>Note:</strong> Since your browser does not support JavaScript,you must press " +
            "the Continue button once to proceed.</p><input type='submit' value='Continue'/></noscript></form>" +
            "<script>window.addEventListener('load', function(){document.forms[0].submit();});</script></body></html>")
            .Replace("{uri}", WebUtility.HtmlEncode(request.Destination));

        var formInputs = new StringBuilder();
        // The artifact is HTML-encoded because it is placed inside a single-quoted attribute.
        formInputs.AppendFormat("    <input type='hidden' name='{0}' value='{1}'/>", "SAMLart", WebUtility.HtmlEncode(request.Artifact));

        // The same whitespace rule as the redirect overloads decides whether RelayState is sent.
        if (!string.IsNullOrWhiteSpace( request.RelayState ))
        {
            formInputs.AppendLine();
            formInputs.AppendFormat( "    <input type='hidden' name='{0}' value='{1}'/>", "RelayState",
                WebUtility.HtmlEncode( request.RelayState ) );
        }

        html = html.Replace("{input}", formInputs.ToString());
        return Task.FromResult( html );
    }

    public async Task<string> CreateSoapBindingPayload(SoapBindingRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException( nameof( request ) );
        }

        // The message element is changed in place, just as in the POST binding.
        if (request.RequiresSigning)
        {
            // Signing happens before the message is copied into the envelope, so the signature is
            // carried into the SOAP body.
            var signature = await signingService.CreateXmlSignature(request.Message, request.SigningCertificate!, request.SigningOptions);

            request.Message.SignMessage( signature );
        }

        var soapEnvelope = new XElement( SamlConstants.NameSpaces.SoapEnvelope + "Envelope" );
        // This declares the SOAP-ENV prefix for the SOAP 1.1 envelope namespace URI on the root
        // element.
        soapEnvelope.Add( new XAttribute( XNamespace.Xmlns + "SOAP-ENV",
            "http://schemas.xmlsoap.org/soap/envelope/" ) );

        var body = new XElement( SamlConstants.NameSpaces.SoapEnvelope + "Body" );
        // The message is converted only after signing, so the signature element is part of what
        // goes into the body.
        body.Add( request.Message.ToXElement() );

        soapEnvelope.Add( body );
        // Formatting is disabled so that no whitespace is added inside the signed content.
        return soapEnvelope.ToString( SaveOptions.DisableFormatting );
    }
}
