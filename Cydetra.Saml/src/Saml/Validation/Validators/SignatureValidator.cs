/*
 * Checks SAML message and assertion signatures as a step in a decorator chain: Validate first runs
 * the wrapped validator, then decides from the binding and the parsed message whether a
 * message-level signature, an assertion signature or both are present, and picks a certificate
 * list from the message type. Message signatures go to the redirect or POST helper by binding, and
 * assertion signatures go to VerifyAssertionSignature. Each helper returns either the validated
 * message or a result built by Invalid. Validate turns a helper's error result into a thrown
 * SignatureValidationException, but returns an invalid result when signing is required and nothing
 * is signed. The only state is the requirement flag and the signature service set in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.IdentityModel.Logging;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.Validation.Validators;

/// <summary>
/// Decorator that checks message and assertion signatures after the wrapped validator succeeds; a
/// failed signature throws rather than returning an invalid result.
/// </summary>
internal class SignatureValidator : ValidatorDecorator
{
    /// <summary>
    /// Default for whether an unsigned message is rejected; for AuthnRequests a service provider's
    /// setting can replace it per message.
    /// </summary>
    private readonly bool requireSignature;
    private readonly ISamlSignatureValidationService signatureValidationService;

    public SignatureValidator(
        bool requireSignature,
        ISamlSignatureValidationService signatureValidationService,
        IValidator validator) : base(validator)
    {
        this.requireSignature = requireSignature;
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validationResult = await base.Validate();
        // Signatures are only checked on a message the wrapped validator accepted.
        if (validationResult.IsError) return validationResult;

        var request = validationResult.ValidatedMessage;
        var isMessageSigned = this.IsMessageSigned(request);
        var isAssertionSigned = this.IsAssertionSigned(request);
        // A local copy lets the AuthnRequest override below apply to this message alone, since the
        // field is read-only.
        var signingRequired = this.requireSignature;
        // For an AuthnRequest, a service provider's own setting overrides the global requirement,
        // both to require and to waive signing.
        if (request.Message is SamlRequest authRequest && authRequest.Type == "AuthnRequest" && request.ServiceProvider?.RequireAuthenticationRequestsSigned is { } spRequireAuthSigned)
        {
            // A null setting leaves the global value; true or false replaces it, so a false
            // setting lets an unsigned AuthnRequest pass even when the global flag is on.
            signingRequired = spRequireAuthSigned;
        }

        // No signature validation to perform
        if (!isMessageSigned && !isAssertionSigned && !signingRequired) return validationResult;

        // Invalid if signature is required and no signature
        if (!isMessageSigned && !isAssertionSigned && signingRequired) return Invalid(request, "Invalid SAML Request", "SAML message not signed and signature is set to required");

        // Set signing key to use for validation
        var signingCertificates = new List<X509Certificate2>();
        // AuthnRequests use only the service provider's keys and "Response" messages only the
        // identity provider's; other messages prefer the identity provider and fall back to the
        // service provider.
        switch (request.Message)
        {
            // ServiceProvider is dereferenced without a null check here, so it must be set for
            // AuthnRequests. A message that is neither a request nor a response matches no case
            // and leaves the list empty.
            case SamlRequest samlRequest when samlRequest.Type == "AuthnRequest":
                signingCertificates = request.ServiceProvider.SigningCertificates;
                break;
            case SamlRequest samlRequest:
                // The fallback also applies when the identity provider exists but its
                // SigningCertificates is null.
                signingCertificates = request.IdentityProvider?.SigningCertificates ?? request.ServiceProvider.SigningCertificates;
                break;
            case SamlResponse samlResponse when samlResponse.Type == "Response":
                signingCertificates = request.IdentityProvider.SigningCertificates;
                break;
            case SamlResponse samlResponse:
                signingCertificates = request.IdentityProvider?.SigningCertificates ?? request.ServiceProvider.SigningCertificates;
                break;
        }

        // Validate message signature
        if (isMessageSigned)
        {
            // No default case is needed: IsMessageSigned returns false for any other binding, so
            // this block is never entered with one.
            switch (request.BindingType)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                    var redirectResult = await this.VerifyRedirectMessageSignature(request, signingCertificates);
                    // Failures are thrown as exceptions through the logging helper instead of
                    // being returned to the caller.
                    if (redirectResult?.IsError == true)
                        throw LogHelper.LogException<SignatureValidationException>($"{redirectResult.Error}: {redirectResult.ErrorDescription}");
                    break;
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
                    var postResult = await this.VerifyPostMessageSignature(request, signingCertificates);
                    if (postResult?.IsError == true)
                        throw LogHelper.LogException<SignatureValidationException>($"{postResult.Error}: {postResult.ErrorDescription}");
                    break;
            }
        }

        // Validate assertion signature
        if (isAssertionSigned)
        {
            // The assertion is checked with the same certificate list as the message, and both
            // checks must pass for the message to be accepted.
            var assertionResult = await this.VerifyAssertionSignature(request, signingCertificates);
            if (assertionResult?.IsError == true)
                throw LogHelper.LogException<SignatureValidationException>($"{assertionResult.Error}: {assertionResult.ErrorDescription}");
        }

        // A new result wrapping the same message is returned, not the wrapped validator's result.
        return new SamlValidationResult(request);
    }

    public bool IsMessageSigned(ValidatedSamlMessage request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Unlike the newer validator, an unknown binding counts as unsigned here instead of
        // throwing.
        return request.BindingType switch
        {
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" => !string.IsNullOrWhiteSpace(request.Signature),
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" => IsPostRequestSigned(),
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact" => IsPostRequestSigned(),
            _ => false
        };

        // The XmlElement indexer looks only at direct children of the root, so a signature
        // enveloped in an assertion does not mark the message itself as signed.
        bool IsPostRequestSigned()
        {
            // The decoded message is parsed again on every call.
            var xml = request.DecodedRawSamlMessage.CreateFromString();
            var signature = xml.DocumentElement?["Signature", "http://www.w3.org/2000/09/xmldsig#"];
            return signature != null;
        }
    }

    private bool IsAssertionSigned(ValidatedSamlMessage request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Requests are never treated as assertion-signed; only a response whose parsed Assertion
        // carries a Signature is.
        if (request.Message is SamlResponse message && message.Assertion?.Signature != null)
        {
            return true;
        }

        return false;
    }

    private async Task<SamlValidationResult> VerifyRedirectMessageSignature(ValidatedSamlMessage request, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        if (string.IsNullOrWhiteSpace(request.SignatureAlgorithm))
        {
            return Invalid(request, "Invalid SAML Request", "SAML message missing signature algorithm");
        }

        // Only the redirect path checks for an empty list here; the POST path hands the list to
        // the service unchanged, and the assertion path throws.
        if (!signingCertificates.Any())
        {
            return Invalid(request, "Invalid SAML Request", "SAML message signed using unknown key");
        }

        // Same raw, undecoded query parsing as used to build the signed string; see the ordering
        // rule below.
        var queryString = request.RawUrl.Split('?').Last().Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1]);

        // The message type selects the query key that was signed, for example a SamlResponse uses
        // "SAMLResponse".
        var requestOrResponse = request.Message switch
        {
            SamlRequest => "SAMLRequest",
            SamlResponse => "SAMLResponse",
            _ => null,
        };

        if (requestOrResponse == null)
        {
            return Invalid(request, "Unsupported SAML Request", "Invalid message type");
        }

        string signedMessage;
        // RelayState from the context decides the format, but its value comes from the raw query,
        // so a missing RelayState or SigAlg key throws KeyNotFoundException. For
        // "…?SAMLRequest=a%2Bb&RelayState=r&SigAlg=x&Signature=s" the signed string becomes
        // "SAMLRequest=a%2Bb&RelayState=r&SigAlg=x", leaving out the Signature parameter.
        if (!string.IsNullOrWhiteSpace(request.RelayState))
        {
            signedMessage = string.Format(CultureInfo.InvariantCulture, "{0}={1}&RelayState={2}&SigAlg={3}", requestOrResponse, queryString[requestOrResponse], queryString["RelayState"], queryString["SigAlg"]);
        }
        else
        {
            signedMessage = string.Format(CultureInfo.InvariantCulture, "{0}={1}&SigAlg={2}", requestOrResponse, queryString[requestOrResponse], queryString["SigAlg"]);
        }

        // The rebuilt string goes to the service with the context's own Signature and
        // SignatureAlgorithm values, not with the query values.
        var result = await this.signatureValidationService.ValidateRedirectBindingSignature(signedMessage, request.Signature, request.SignatureAlgorithm, signingCertificates);
        return result.IsValid ? new SamlValidationResult(request) : Invalid(request, result.Error, result.ErrorMessage);
    }

    private async Task<SamlValidationResult> VerifyPostMessageSignature(ValidatedSamlMessage request, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        var xml = request.DecodedRawSamlMessage.CreateFromString().DocumentElement;
        if (xml == null)
        {
            // A document with no root element gives an invalid result here, where the newer
            // validator throws.
            return Invalid(request, "Invalid SAML Request", "Unable to load message signature xml");
        }

        // The whole root element is passed, so the message-level signature is the one checked
        // against the list.
        var result = await this.signatureValidationService.ValidateXmlSignature(xml, signingCertificates);
        return result.IsValid ? new SamlValidationResult(request) : Invalid(request, result.Error, result.ErrorMessage);
    }

    public async Task<SamlValidationResult> VerifyAssertionSignature(ValidatedSamlMessage request, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // In Validate an empty list can reach this point, for example a Response whose identity
        // provider has no certificates, and it then throws here instead of returning an invalid
        // result.
        if (signingCertificates == null || !signingCertificates.Any())
        {
            throw new ArgumentNullException(nameof(signingCertificates));
        }

        if (request.Message is not SamlResponse samlResponse)
        {
            throw new ValidatorException("Signature validator tried to verify an assertion but the message is not a SAML response");
        }

        XmlElement? assertion;
        // For an artifact response with a plain assertion, the assertion is located in the full
        // artifact response XML as the first element that has a saml:Subject child.
        if (request.BindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact" && samlResponse.EncryptedAssertionXml == null)
        {
            // Artifact binding needs the wrapper type, because only it keeps the artifact response
            // XML.
            if (request.Message is not SamlArtifactResponseWrapper wrapper)
                throw new ValidatorException("Signature validator received artifact binding request with missing artifact response XML");

            // The artifact response XML is parsed fresh from the wrapper's string on each call.
            var artifactDocument = wrapper.ArtifactResponseXml.CreateFromString();
            var nsmgr = new XmlNamespaceManager(new NameTable());
            // The "saml" prefix is bound only in this manager, so it matches the assertion
            // namespace whatever prefix the document uses.
            nsmgr.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            // The XPath returns the first element in document order that has a saml:Subject child,
            // anywhere in the artifact response.
            assertion = (XmlElement?)artifactDocument.SelectSingleNode("//*[saml:Subject]", nsmgr);
        }
        else
        {
            // Non-artifact bindings, and artifact responses whose assertion is encrypted, use the
            // assertion XML already held by the response.
            assertion = samlResponse?.AssertionXml;
        }

        // A missing assertion gives an invalid result rather than an exception, so Validate
        // rethrows it as a SignatureValidationException.
        if (assertion == null)
        {
            return Invalid(request, "Invalid SAML Request", "Unable to load assertion signature xml");
        }

        // Only the located assertion element is passed, so the signature inside it is verified
        // independently of any message-level signature.
        var result = await this.signatureValidationService.ValidateXmlSignature(assertion, signingCertificates);
        return result.IsValid ? new SamlValidationResult(request) : Invalid(request, result.Error, result.ErrorMessage);
    }
}
