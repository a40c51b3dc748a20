/*
 * Reads the SAML payload and its companion parameters from the raw message parameters and copies
 * them onto the message. It then decodes the payload according to the binding type: base64 plus
 * raw DEFLATE for HTTP-Redirect, base64 only for HTTP-POST, and unchanged for HTTP-Artifact.
 * Decoding failures become Invalid results. The final check rejects an empty or whitespace decoded
 * message, which also covers any binding type that matches none of the three branches, unless
 * DecodedRawSamlMessage already holds text.
 */
using System.Threading.Tasks;

using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Validators;

using System;
using System.IO;
using System.IO.Compression;
using System.Text;

internal class CoreParameterValidator : ValidatorDecorator
{
    public CoreParameterValidator(IValidator validator)
        : base(validator)
    {
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var result = await base.Validate();
        if (result.IsError)
        {
            return result;
        }

        var message = result.ValidatedMessage;

        // The first non-null value wins, in the order SAMLRequest, SAMLResponse, ArtifactResponse.
        // An empty SAMLRequest is not null, so it is chosen over a present SAMLResponse and is
        // then rejected by the emptiness check.
        string? samlRequestOrResponse = message.Raw.Get("SAMLRequest") ?? message.Raw.Get("SAMLResponse") ?? message.Raw.Get("ArtifactResponse");
        string? relayState = message.Raw.Get("RelayState");
        string? sigAlg = message.Raw.Get("SigAlg");
        string? signature = message.Raw.Get("Signature");

        if (string.IsNullOrEmpty(samlRequestOrResponse))
        {
            return Invalid(message, "Invalid SAML Request", "Missing SAML request or response parameter");
        }

        // These are assigned before decoding, so the message carried by an Invalid decode result
        // already holds them.
        message.RawSamlMessage = samlRequestOrResponse;
        message.RelayState = relayState;
        message.SignatureAlgorithm = sigAlg;
        message.Signature = signature;

        if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
        {
            try
            {
                using (var decompressedStream = new MemoryStream())
                {
                    // Convert.FromBase64String throws FormatException on bad base64. DeflateStream
                    // reads raw DEFLATE data with no zlib header, the form the Redirect binding
                    // uses. Both failures are caught below.
                    using (var compressedStream = new MemoryStream(Convert.FromBase64String(samlRequestOrResponse)))
                    {
                        using (var deflateStream =
                               new DeflateStream(compressedStream, CompressionMode.Decompress))
                        {
                            await deflateStream.CopyToAsync(decompressedStream);
                            var outputBytes = decompressedStream.ToArray();
                            // The decompressed bytes are decoded as UTF-8.
                            message.DecodedRawSamlMessage = Encoding.UTF8.GetString(outputBytes);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return Invalid(
                    message,
                    "Invalid SAML Request",
                    @$"Failed to decompress SAML request or response. Exception message: {e.Message}");
            }
        }
        else if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
        {
            try
            {
                var samlBytes = Convert.FromBase64String(samlRequestOrResponse);
                message.DecodedRawSamlMessage = Encoding.UTF8.GetString(samlBytes);
            }
            catch (Exception e)
            {
                return Invalid(
                    message,
                    "Invalid SAML Request",
                    @$"Failed to decode SAML request or response. Exception message: {e.Message}");
            }
        }
        else if (message.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
        {
            // Artifact payloads are used as they are, with no base64 or compression step.
            message.DecodedRawSamlMessage = samlRequestOrResponse;
        }

        if (string.IsNullOrWhiteSpace(message.DecodedRawSamlMessage))
        {
            return Invalid(
                message,
                "Invalid SAML Request",
                "Failed to decompress or decode SAML request or response");
        }

        return new SamlValidationResult(message);
    }
}
