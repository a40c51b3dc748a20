/*
 * Turns an unvalidated SAML message taken from an HTTP request into a validation context. A public
 * entry point picks the parameter name, and CreateValidationContext reads that parameter.
 * ExtractMessageFromBinding then undoes the binding's encoding, and ParseDecodedSamlMessage hands
 * the text to one of the two injected parsers. The result carries the parsed message together with
 * the raw and decoded text, the current HttpContext and the relay-state and signature parameters.
 * Decoding and parsing are protected virtual steps, so a subclass can replace either one while the
 * order stays the same.
 */
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Factories
{
    public class SamlMessageValidationContextFactory : ISamlMessageValidationContextFactory
    {
        /// <summary>
        /// Read only when a context is built, so each context receives the HttpContext that is
        /// current at that moment.
        /// </summary>
        private readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// Used for the POST and Redirect bindings, whose parameter name is SAMLResponse.
        /// </summary>
        private readonly ISamlMessageParser<SamlResponse> samlResponseParser;
        /// <summary>
        /// Used for the Artifact binding, whose parameter name is ArtifactResponse.
        /// </summary>
        private readonly ISamlMessageParser<SamlArtifactResponseWrapper> samlArtifactResponseWrapperParser;

        public SamlMessageValidationContextFactory(
            IHttpContextAccessor httpContextAccessor,
            ISamlMessageParser<SamlResponse> samlResponseParser,
            ISamlMessageParser<SamlArtifactResponseWrapper> samlArtifactResponseWrapperParser
            )
        {
            // Null checks run at construction, so a missing dependency fails when the factory is
            // built rather than when the first message is handled.
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.samlResponseParser = samlResponseParser ?? throw new ArgumentNullException(nameof(samlResponseParser));
            this.samlArtifactResponseWrapperParser = samlArtifactResponseWrapperParser ?? throw new ArgumentNullException(nameof(samlArtifactResponseWrapperParser));
        }

        /// <summary>
        /// Requests always read the SAMLRequest parameter, whatever their binding is. An unknown
        /// binding therefore reaches the default branch of ExtractMessageFromBinding instead of
        /// failing here.
        /// </summary>
        public Task<ISamlMessageValidationContext> CreateRequestValidationContext(UnvalidatedSamlMessage validationData)
            => CreateValidationContext("SAMLRequest", validationData);

        public Task<ISamlMessageValidationContext> CreateResponseValidationContext(UnvalidatedSamlMessage validationData)
        {
            string samlMessageType;
            // The chosen name is both the parameter key that is read and the selector used by
            // ParseDecodedSamlMessage. For example, HTTP-Artifact maps to ArtifactResponse, while
            // HTTP-POST and HTTP-Redirect both map to SAMLResponse.
            switch (validationData.BindingType)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
                    samlMessageType = "ArtifactResponse";
                    break;
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                    samlMessageType = "SAMLResponse";
                    break;
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                    samlMessageType = "SAMLResponse";
                    break;
                default:
                    // An unknown binding fails here with NotSupportedException, before any
                    // parameter is read.
                    throw new NotSupportedException();
            }

            return CreateValidationContext(samlMessageType, validationData);
        }

        protected async Task<ISamlMessageValidationContext> CreateValidationContext(
            string messageParameter,
            UnvalidatedSamlMessage validationData) // data object for passing around all the bits we need to build a validation context
        {
            var rawSamlMessage = validationData.Parameters.Get(messageParameter);

            // A missing, empty or whitespace-only value is rejected before any decoding is
            // attempted.
            if (string.IsNullOrWhiteSpace(rawSamlMessage))
            {
                throw new SamlValidationContextException("Invalid SAML Response", $"Missing {messageParameter} parameter");
            }

            var decodedRawSamlMessage = await ExtractMessageFromBinding(
                validationData.BindingType,
                rawSamlMessage,
                messageParameter);

            // Decoding can produce blank text, for example Base64 that encodes only spaces. That
            // case is stopped here, because the parsers reject blank input with
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(decodedRawSamlMessage))
            {
                throw new SamlValidationContextException("Invalid SAML Response", $"Extracted {messageParameter} message empty");
            }

            SamlMessage samlMessage;
            try
            {
               // Any exception from parsing is wrapped below under one title, with the inner
               // message as the description. This includes a SamlValidationContextException raised
               // inside a parser.
               samlMessage = await ParseDecodedSamlMessage(messageParameter, decodedRawSamlMessage);
            }
            catch (Exception e)
            {
                throw new SamlValidationContextException("Failed to parse SAML message into XML", e.Message, e);
            }

            // RelayState, SigAlg and Signature come from the same parameter collection as the
            // message. SigAlg and Signature are where the HTTP-Redirect binding carries its
            // signature.
            return new SamlMessageValidationContext
            {
                SamlMessage = samlMessage,
                DecodedRawSamlMessage = decodedRawSamlMessage,
                HttpContext = httpContextAccessor.HttpContext,
                RawSamlMessage = rawSamlMessage,
                BindingType = validationData.BindingType,
                EntityId = validationData.EntityId,
                RawUrl = validationData.RawUrl,
                RawParameters = validationData.Parameters,
                SamlOptions = validationData.SamlOptions,
                RelayState = validationData.Parameters.Get("RelayState"),
                SignatureAlgorithm = validationData.Parameters.Get("SigAlg"),
                Signature = validationData.Parameters.Get("Signature"),
                IdentityProvider = validationData.IdentityProvider
            };
        }

        /// <summary>
        /// Selects a parser from the parameter name chosen by the caller. ArtifactResponse uses the
        /// wrapper parser and SAMLResponse uses the response parser.
        /// </summary>
        protected virtual async Task<SamlMessage> ParseDecodedSamlMessage(string messageParameter, string decodedRawSamlMessage)
        {
            SamlMessage result;
            switch (messageParameter)
            {
                case "SAMLRequest":
                    throw new NotSupportedException();
                case "SAMLResponse":
                    result = await samlResponseParser.Parse(decodedRawSamlMessage);
                    break;
                case "ArtifactResponse":
                    result = await samlArtifactResponseWrapperParser.Parse(decodedRawSamlMessage);
                    break;
                default:
                    // Any name outside the three cases ends here, with the name itself as the
                    // description.
                    throw new SamlValidationContextException("Invalid SAML message type", messageParameter);
            }
            return result;
        }

        /// <summary>
        /// Dispatches on the binding URI. Only the Redirect branch is asynchronous, because it
        /// decompresses a stream.
        /// </summary>
        protected virtual async Task<string> ExtractMessageFromBinding(
            string binding,
            string rawMessage,
            string messageParameter)
        {
            string result;
            switch (binding)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                    result = await ExtractHttpRedirectBindingMessage(rawMessage);
                    break;
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                    result = ExtractHttpPostBindingMessage(rawMessage, messageParameter);
                    break;
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
                    result = ExtractHttpArtifactBindingMessage(rawMessage, messageParameter);
                    break;
                default:
                    // An unrecognised binding URI is reported with the URI as the description.
                    throw new SamlValidationContextException("Invalid SAML binding type", binding);
            }

            return result;
        }

        /// <summary>
        /// The Redirect binding carries Base64 of raw DEFLATE data. The value is Base64-decoded,
        /// inflated and then read as UTF-8, and any failure is wrapped in a
        /// SamlValidationContextException.
        /// </summary>
        protected virtual async Task<string> ExtractHttpRedirectBindingMessage(string rawSamlMessage)
        {
            try
            {
                // Declared outside the inner block so that it outlives the compressed and deflate
                // streams; ToArray reads it after they have been closed.
                using var decompressedStream = new MemoryStream();
                using (var compressedStream = new MemoryStream(Convert.FromBase64String(rawSamlMessage)))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    await deflateStream.CopyToAsync(decompressedStream);
                }
                var decompressedResult = decompressedStream.ToArray();
                return Encoding.UTF8.GetString(decompressedResult);
            }
            catch (Exception e)
            {
                throw new SamlValidationContextException("Invalid SAML Request", $"Failed to decompress SAML Message. Exception message: {e.Message}", e);
            }
        }

        /// <summary>
        /// The POST binding carries plain Base64 with no compression. For example, 8 Base64
        /// characters decode to 6 bytes, which are then read as UTF-8 text.
        /// </summary>
        protected virtual string ExtractHttpPostBindingMessage(string rawSamlMessage, string messageParameter)
        {
            try
            {
                var decodedResult = Convert.FromBase64String(rawSamlMessage);
                return Encoding.UTF8.GetString(decodedResult);
            }
            catch (Exception e)
            {
                // The error title is chosen from the parameter name. Any other name, such as
                // ArtifactResponse, throws a SamlValidationContextException with no title and no
                // inner exception.
                string errorTitle;
                switch (messageParameter)
                {
                    case "SAMLRequest":
                        errorTitle = "Invalid SAML Request";
                        break;
                    case "SAMLResponse":
                        errorTitle = "Invalid SAML Response";
                        break;
                    default:
                        throw new SamlValidationContextException();
                }

                throw new SamlValidationContextException(errorTitle, $"Failed to decode SAML Message. Exception message: {e.Message}", e);
            }

        }

        /// <summary>
        /// The Artifact parameter value is passed to the parser unchanged, so it is expected to be
        /// the message XML itself.
        /// </summary>
        protected virtual string ExtractHttpArtifactBindingMessage(string rawSamlMessage, string messageParameter)
        {
            // no decoding required
            return rawSamlMessage;
        }


    }
}
