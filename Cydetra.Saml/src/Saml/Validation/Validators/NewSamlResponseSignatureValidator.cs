/*
 * Checks the signatures on an incoming SAML response and records failures as errors on the
 * validation context instead of throwing. Validate first requires that the message, its assertion,
 * or both are signed, and that the identity provider has at least one signing certificate; failing
 * either check adds one error and stops. A signed message is then verified according to its
 * binding: Redirect rebuilds the signed query string from the raw URL, while POST and Artifact
 * verify the XML signature on the decoded document. A signed assertion is verified afterwards on
 * its own, so one response can collect both a message error and an assertion error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators;

internal class NewSamlResponseSignatureValidator : ISamlMessageValidator
{
    private readonly ISamlSignatureValidationService signatureValidationService;

    public NewSamlResponseSignatureValidator(ISamlSignatureValidationService signatureValidationService)
    {
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
    }

    public async Task Validate(ISamlMessageValidationContext validationContext)
    {
        // Only responses get past this point, so the Redirect path below always rebuilds the
        // string under the SAMLResponse name.
        if (validationContext.SamlMessage is not SamlResponse)
        {
            throw new ArgumentException("SAML message must be a SAML response",
                nameof(validationContext.SamlMessage));
        }

        var isMessageSigned = this.IsMessageSigned(validationContext);
        var isAssertionSigned = this.IsAssertionSigned(validationContext);
        // When neither flag is set there is nothing to verify, so an error carrying both flags is
        // recorded.
        if (!isMessageSigned && !isAssertionSigned)
        {
            var error = new SamlResponseSignatureRequired(this.GetType(), validationContext.EntityId, isMessageSigned, isAssertionSigned);
            validationContext.AddError(error);
            return;
        }

        var signingCertificates = validationContext.IdentityProvider.SigningCertificates;
        if (!signingCertificates.Any())
        {
            var error = new SigningCertificateCollectionEmpty(this.GetType(), validationContext.EntityId);
            validationContext.AddError(error);
            return;
        }

        // The two checks are independent, so a response whose message and assertion are both
        // signed is verified twice, once for each scope. An unknown binding throws.
        if (isMessageSigned)
        {
            switch (validationContext.BindingType)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                    await this.VerifyRedirectMessageSignature(validationContext, signingCertificates);
                    break;
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
                    await this.VerifyPostMessageSignature(validationContext, signingCertificates);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (isAssertionSigned)
        {
            await this.VerifyAssertionSignature(validationContext, signingCertificates);
        }
    }

    internal bool IsMessageSigned(ISamlMessageValidationContext request)
    {
        // Parses the decoded message and looks only for a Signature element in the XML-DSig
        // namespace that is a direct child of the root. A signature nested deeper, such as one
        // inside the assertion, does not count.
        bool CheckXmlSignature()
        {
            var xml = request.DecodedRawSamlMessage.CreateFromString();
            var signature = xml.DocumentElement?["Signature", "http://www.w3.org/2000/09/xmldsig#"];
            return signature != null;
        }

        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Redirect carries the signature as a separate query parameter, so a non-blank value is
        // enough; the POST and Artifact bindings embed it in the XML.
        return request.BindingType switch
        {
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" => !string.IsNullOrWhiteSpace(request.Signature),
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" => CheckXmlSignature(),
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact" => CheckXmlSignature(),
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    internal bool IsAssertionSigned(ISamlMessageValidationContext request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // The response counts as signed only when it has an assertion and that assertion has a
        // signature. A missing assertion gives false, not an error.
        if (request.SamlMessage is SamlResponse message && message.Assertion?.Signature != null)
        {
            return true;
        }

        return false;
    }

    private async Task VerifyRedirectMessageSignature(ISamlMessageValidationContext validationContext, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        // A missing algorithm is recorded, and the signature cannot be verified without it.
        if (string.IsNullOrWhiteSpace(validationContext.SignatureAlgorithm))
        {
            var error = new SignatureAlgorithmMissing(this.GetType(), validationContext.EntityId);
            validationContext.AddError(error);
            return;
        }

        var requestOrResponse = validationContext.SamlMessage switch
        {
            SamlRequest => "SAMLRequest",
            SamlResponse => "SAMLResponse",
            _ => throw new ArgumentOutOfRangeException(),
        };

        // Splits the text after the last '?' into name-value pairs and keeps the values exactly as
        // they appear, without URL decoding. A repeated parameter name makes ToDictionary throw,
        // and a missing key read below throws KeyNotFoundException.
        var queryString = validationContext.RawUrl.Split('?').Last().Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1]);
        string signedMessage;
        // The signed string is rebuilt in a fixed order with Signature left out. For example,
        // 'SAMLResponse=abc&RelayState=xyz&SigAlg=alg&Signature=sig' becomes
        // 'SAMLResponse=abc&RelayState=xyz&SigAlg=alg'. RelayState is included only when the
        // context holds a non-blank value.
        if (!string.IsNullOrWhiteSpace(validationContext.RelayState))
        {
            signedMessage = string.Format(CultureInfo.InvariantCulture, "{0}={1}&RelayState={2}&SigAlg={3}", requestOrResponse, queryString[requestOrResponse], queryString["RelayState"], queryString["SigAlg"]);
        }
        else
        {
            signedMessage = string.Format(CultureInfo.InvariantCulture, "{0}={1}&SigAlg={2}", requestOrResponse, queryString[requestOrResponse], queryString["SigAlg"]);
        }

        // The service checks the rebuilt string against the separate Signature value using the
        // declared algorithm and the identity provider's certificates; a failure adds one error.
        var result = await this.signatureValidationService.ValidateRedirectBindingSignature(signedMessage, validationContext.Signature, validationContext.SignatureAlgorithm, signingCertificates);
        if (!result.IsValid)
        {
            var error = new SignatureInvalid(this.GetType(), validationContext.EntityId);
            validationContext.AddError(error);
        }
    }

    private async Task VerifyPostMessageSignature(ISamlMessageValidationContext validationContext, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        // The decoded message is parsed again, and its whole root element goes to the service to
        // be checked against the supplied certificates.
        var xmlDocument = validationContext.DecodedRawSamlMessage.CreateFromString();
        var xml = xmlDocument.DocumentElement;
        // A document with no root element throws instead of adding an error.
        if (xml == null)
        {
            throw new XmlException("Could not parse signature XML from decoded message");
        }

        var result = await this.signatureValidationService.ValidateXmlSignature(xml, signingCertificates);
        if (!result.IsValid)
        {
            var error = new SignatureInvalid(this.GetType(), validationContext.EntityId);
            validationContext.AddError(error);
        }
    }

    /// <summary>
    /// This method is public and checks its own inputs again even though Validate already ensured
    /// them. A null context or a null or empty certificate list throws ArgumentNullException, and a
    /// message that is not a response throws ArgumentException.
    /// </summary>
    public async Task VerifyAssertionSignature(ISamlMessageValidationContext validationContext, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        if (validationContext == null)
        {
            throw new ArgumentNullException(nameof(validationContext));
        }

        if (signingCertificates == null || !signingCertificates.Any())
        {
            throw new ArgumentNullException(nameof(signingCertificates));
        }

        var response = validationContext.SamlMessage as SamlResponse;
        if (response == null)
        {
            throw new ArgumentException("Signature validator tried to verify an assertion but the message is not a SAML response");
        }

        // Only the assertion XML is checked here, so this check works the same whether or not the
        // enclosing response is signed.
        var result = await signatureValidationService.ValidateXmlSignature(response.AssertionXml, signingCertificates);

        if (!result.IsValid)
        {
            // Unlike the message-level SignatureInvalid, this error carries the service's error
            // code and message.
            var error = new AssertionSignatureInvalid(this.GetType(), validationContext.EntityId, result.Error, result.ErrorMessage);
            validationContext.AddError(error);
        }
    }
}
