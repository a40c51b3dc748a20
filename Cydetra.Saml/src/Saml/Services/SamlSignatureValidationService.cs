/*
 * Verifies SAML message signatures against a caller-supplied set of trusted certificates, either
 * as a detached redirect-binding signature over a string or as an enveloped XML signature inside
 * an element. The redirect path hashes the signed string once and tries each certificate's public
 * key until one verifies. The XML path loads the element's child ds:Signature into SignedXml,
 * checks its reference and transforms with ValidateReferences, then sets the enveloped transform's
 * signature position with UpdateSignatureIndex before CheckSignature runs against each
 * certificate. Rejections come back as failed SignatureValidationResult values in completed tasks,
 * while missing arguments throw.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Cydetra.Saml.Extensions;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services;

public class SamlSignatureValidationService : ISamlSignatureValidationService
{
    /// <summary>
    /// Reflection handle to a non-public instance property of the enveloped-signature transform; it
    /// is null when the runtime type has no such property, and UpdateSignatureIndex then leaves the
    /// transform unchanged.
    /// </summary>
    internal static readonly PropertyInfo SignaturePosition = typeof(XmlDsigEnvelopedSignatureTransform).GetProperty("SignaturePosition", BindingFlags.NonPublic | BindingFlags.Instance);

    private readonly ILogger<ISamlSignatureValidationService> logger;

    public SamlSignatureValidationService(ILogger<ISamlSignatureValidationService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// A null or whitespace string, or a null or empty certificate collection, throws
    /// ArgumentNullException; an algorithm URI that the parser does not recognise returns a failure
    /// instead of throwing.
    /// </summary>
    public Task<SignatureValidationResult> ValidateRedirectBindingSignature(string signedData, string signature, string signatureAlgorithm, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        if (string.IsNullOrWhiteSpace(signedData))
        {
            throw new ArgumentNullException(nameof(signedData));
        }

        if (string.IsNullOrWhiteSpace(signature))
        {
            throw new ArgumentNullException(nameof(signature));
        }

        if (string.IsNullOrWhiteSpace(signatureAlgorithm))
        {
            throw new ArgumentNullException(nameof(signatureAlgorithm));
        }

        if (signingCertificates == null || !signingCertificates.Any())
        {
            throw new ArgumentNullException(nameof(signingCertificates));
        }

        var signatureDescription = CryptographyExtensions.SignatureDescriptionParser(signatureAlgorithm);
        if (signatureDescription == null)
        {
            return Invalid("Unsupported SAML Request", $"SAML message signed using unsupported algorithm of '{signatureAlgorithm}'");
        }

        var digest = signatureDescription.CreateDigest();
        if (digest == null)
        {
            throw new ValidatorException($"Unable to create digest. Signing algorithm of '{signatureAlgorithm}' is supported but was unable to initialize.");
        }

        // The hash is computed once; VerifySignature reads the finished hash from this object, so
        // the same digest serves every certificate tried below.
        digest.ComputeHash(Encoding.UTF8.GetBytes(signedData));

        var validSignature = false;
        // Once a certificate verifies, the remaining ones are skipped. A signature that is not
        // valid Base64 makes Convert.FromBase64String throw, and nothing here catches it.
        foreach (var certificate in signingCertificates)
        {
            if (!validSignature)
            {
                validSignature = signatureDescription
                        .CreateDeformatter(GetPublicKey(certificate))
                        .VerifySignature(digest, Convert.FromBase64String(signature));

                this.logger.LogDebug($"Signature validation {(validSignature ? "passed" : "failed")} against certificate with thumbprint: {certificate.Thumbprint}");
            }
        }

        if (!validSignature)
        {
            return Invalid("Invalid SAML Request", "Invalid SAML message signature");
        }

        return Task.FromResult(SignatureValidationResult.Success());
    }

    /// <summary>
    /// The signature must be a direct child ds:Signature of signedElement, because the indexer
    /// finds only the first child element with that local name and namespace.
    /// </summary>
    public Task<SignatureValidationResult> ValidateXmlSignature(XmlElement signedElement, IReadOnlyCollection<X509Certificate2> signingCertificates)
    {
        if (signedElement == null)
        {
            throw new ArgumentNullException(nameof(signedElement));
        }

        if (signingCertificates == null || !signingCertificates.Any())
        {
            throw new ArgumentNullException(nameof(signingCertificates));
        }

        var validSignature = false;
        var signedXml = new SignedXml(signedElement);
        var xmlNode = signedElement["Signature", "http://www.w3.org/2000/09/xmldsig#"];
        if (xmlNode == null)
        {
            return Invalid("Invalid SAML Request", "Unable to load signature xml");
        }

        // Any exception from loading, reference checking or the index update is logged and turned
        // into the same "Unable to load signature xml" failure.
        try
        {
            signedXml.LoadXml(xmlNode);

            var referenceValidation = ValidateReferences(signedXml, signedElement);
            if (!referenceValidation.IsValid)
            {
                return Task.FromResult(referenceValidation);
            }

            // Must run after LoadXml has built the reference's transform chain and before
            // CheckSignature applies that chain.
            UpdateSignatureIndex(signedXml, xmlNode);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex.ToString());
            return Invalid("Invalid SAML Request", "Unable to load signature xml");
        }

        // The debug line is written for every certificate, so after a pass it also names
        // certificates that were never checked.
        foreach (var certificate in signingCertificates)
        {
            if (!validSignature)
            {
                validSignature = signedXml.CheckSignature(GetPublicKey(certificate));
            }

            this.logger.LogDebug($"Signature validation {(validSignature ? "passed" : "failed")} against certificate with thumbprint: {certificate.Thumbprint}");
        }

        if (!validSignature)
        {
            // This lookup sits outside the try block: SingleOrDefault throws if KeyInfo holds more
            // than one X509Data clause or that clause holds more than one certificate.
            var embeddedCert = signedXml.Signature.KeyInfo
                .OfType<KeyInfoX509Data>()
                .SingleOrDefault()?
                .Certificates
                .OfType<X509Certificate2>()
                .SingleOrDefault();

            this.logger.LogDebug(embeddedCert != null ?
                $"The message has an embedded KeyInfo. Certificate thumbprint: {embeddedCert.Thumbprint}" :
                "The message does not have an embedded X509Data KeyInfo");

            if (embeddedCert != null)
            {
                // Passing true checks only the signature value and skips certificate validation. A
                // pass still ends in failure, because this key is not among the trusted
                // certificates; it only yields a more specific error.
                if (signedXml.CheckSignature(embeddedCert, true))
                {
                    this.logger.LogDebug($"Signature validation passed against the certificate embedded within the message. Thumbprint: {embeddedCert.Thumbprint}");
                    return Invalid("Invalid SAML Request", $"SAML signature is valid but uses untrusted key");
                }
                else
                {
                    this.logger.LogDebug($"Signature validation failed against the certificate embedded within the message. Thumbprint: {embeddedCert.Thumbprint}");
                }
            }
        }

        if (!validSignature)
        {
            return Invalid("Invalid SAML Request", "Invalid signature");
        }

        return Task.FromResult(SignatureValidationResult.Success());
    }

    /// <summary>
    /// RSA is tried first, then ECDsa; a certificate with neither key type yields null.
    /// </summary>
    internal AsymmetricAlgorithm GetPublicKey(X509Certificate2 certificate)
    {
        AsymmetricAlgorithm key = certificate.GetRSAPublicKey();
        return key ?? certificate.GetECDsaPublicKey();
    }

    private static Task<SignatureValidationResult> Invalid(string error, string errorMessage)
    {
        return Task.FromResult(SignatureValidationResult.Failure(error, errorMessage));
    }

    /// <summary>
    /// Does nothing when the first reference has no enveloped-signature transform. The stored index
    /// is 1-based: if the signed element's subtree holds two ds:Signature elements and this one
    /// comes second in document order, index becomes 2; if it is not found, index stays 0.
    /// </summary>
    internal static void UpdateSignatureIndex(SignedXml signedXml, XmlNode signatureElement)
    {
        if (signedXml == null)
        {
            throw new ArgumentNullException(nameof(signedXml));
        }

        if (signatureElement == null)
        {
            throw new ArgumentNullException(nameof(signatureElement));
        }

        var transform = GetTransform(signedXml);
        if (transform == null)
        {
            return;
        }

        if (SignaturePosition != null)
        {
            var nsMgr = new XmlNamespaceManager(signatureElement.OwnerDocument.NameTable);
            nsMgr.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

            // signatureElement is a child of the signed element, so this XPath searches the signed
            // element's whole subtree, including signatures on nested elements.
            var signatures = signatureElement.ParentNode.SelectNodes(".//ds:Signature", nsMgr);
            var index = 0;
            for (int i = 0; i < signatures.Count; i++)
            {
                if (signatures[i] == signatureElement)
                {
                    index = i + 1;
                }
            }

            SignaturePosition.SetValue(transform, index);
        }
    }

    /// <summary>
    /// Throws SamlXmlParsingException when SignedInfo has no references. Returns null when the
    /// first reference has no transform chain, and otherwise the last enveloped-signature transform
    /// in that chain, or null if there is none.
    /// </summary>
    internal static Transform GetTransform(SignedXml signedXml)
    {
        if (signedXml == null)
        {
            throw new ArgumentNullException(nameof(signedXml));
        }

        if (signedXml.SignedInfo.References.Count == 0)
        {
            throw new SamlXmlParsingException("Signature is missing required signing info");
        }

        var transformChain = (signedXml.SignedInfo.References[0] as Reference)?.TransformChain;
        if (transformChain == null)
        {
            return null;
        }

        Transform transform = null;
        foreach (var currentTransform in transformChain)
        {
            if (currentTransform is XmlDsigEnvelopedSignatureTransform envelopedTransform)
            {
                transform = envelopedTransform;
            }
        }

        return transform;
    }

    /// <summary>
    /// Accepts only a signature with exactly one reference whose URI resolves to xmlElement itself
    /// and whose transforms are all in SamlConstants.AllowedTransforms; any other case returns a
    /// failure rather than throwing.
    /// </summary>
    internal static SignatureValidationResult ValidateReferences(SignedXml signedXml, XmlNode xmlElement)
    {
        if (signedXml == null)
        {
            throw new ArgumentNullException(nameof(signedXml));
        }

        if (xmlElement == null)
        {
            throw new ArgumentNullException(nameof(xmlElement));
        }

        if (signedXml.SignedInfo.References.Count == 0)
        {
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains 0 references");
        }

        // should not ever have more than 1 reference in a SAML Signature
        if (signedXml.SignedInfo.References.Count != 1)
        {
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains more than 1 reference");
        }

        // The as-cast may give null, which the null-conditional check below treats the same as an
        // empty URI.
        var reference = signedXml.SignedInfo.References[0] as Reference;
        if (string.IsNullOrWhiteSpace(reference?.Uri))
        {
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains empty references");
        }

        // the URI must match the document being verified. no external references
        if (signedXml.GetIdElement(xmlElement.OwnerDocument, reference.Uri.Substring(1)) != xmlElement)
        {
            return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature contains invalid references");
        }

        // Every transform in the chain is checked, so one disallowed algorithm rejects the whole
        // signature.
        foreach (Transform transform in reference.TransformChain)
        {
            if (!SamlConstants.AllowedTransforms.Contains(transform.Algorithm))
            {
                return SignatureValidationResult.Failure("Invalid SAML Request", "XML signature uses unsupported XML transform");
            }
        }

        return SignatureValidationResult.Success();
    }
}
