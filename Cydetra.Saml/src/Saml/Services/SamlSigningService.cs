/*
 * Produces SAML signatures with a certificate's private key, either as a detached redirect-binding
 * signature over a query string or as an enveloped XML signature over an element identified by its
 * ID attribute. Both paths obtain an RSA or ECDsa private key through GetPrivateKey, dispose it
 * after signing and take algorithm URIs from SigningOptions. CreateXmlSignature builds the
 * SignedXml through CreateSignedXml, computes the signature and returns the ds:Signature element,
 * which it does not insert into the message.
 */
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Threading.Tasks;

namespace Cydetra.Saml.Services;

public class SamlSigningService : ISamlSigningService
{
    public Task<string> CreateRedirectBindingSignature(string queryString, X509Certificate2 signingCertificate, SigningOptions options)
    {
        if (string.IsNullOrWhiteSpace(queryString))
        {
            throw new ArgumentNullException(nameof(queryString));
        }

        if (signingCertificate == null)
        {
            throw new ArgumentNullException(nameof(signingCertificate));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // The using declaration disposes the key when the method returns; a certificate without an
        // RSA or ECDsa private key throws SigningKeyException.
        using var privateKey = GetPrivateKey(signingCertificate);
        if (privateKey == null)
        {
            throw new SigningKeyException("Invalid signing certificate. Certificate must contain private key");
        }

        var signatureDescription = CryptographyExtensions.SignatureDescriptionParser(options.SignatureAlgorithm);
        if (signatureDescription == null)
        {
            throw new CryptographicException($"Unsupported signing algorithm of '{options.SignatureAlgorithm}'");
        }

        var digest = signatureDescription.CreateDigest();
        // The hash is computed here, and CreateSignature reads the finished hash from this digest
        // object.
        digest.ComputeHash(Encoding.UTF8.GetBytes(queryString));

        // The Base64 signature is URI-escaped so that characters such as '+', '/' and '=' survive
        // as a query-string value.
        return Task.FromResult(Uri.EscapeDataString(Convert.ToBase64String(
            signatureDescription
            .CreateFormatter(privateKey)
            .CreateSignature(digest))));
    }

    public Task<XmlElement> CreateXmlSignature(XmlElement samlMessage, X509Certificate2 signingCertificate, SigningOptions options)
    {
        if (samlMessage == null)
        {
            throw new ArgumentNullException(nameof(samlMessage));
        }

        if (signingCertificate == null)
        {
            throw new ArgumentNullException(nameof(signingCertificate));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        using var key = GetPrivateKey(signingCertificate);
        if (key == null)
        {
            throw new SigningKeyException("Invalid signing certificate. Certificate must contain private key");
        }

        // KeyInfoX509Data places the signing certificate in the signature's KeyInfo, so the
        // recipient can see which certificate signed.
        var signedXml = CreateSignedXml(samlMessage, key, new KeyInfoX509Data(signingCertificate), options);
        signedXml.ComputeSignature();

        // The returned element is not attached to samlMessage here; the caller must place it
        // inside the message for the enveloped reference to apply.
        return Task.FromResult(signedXml.GetXml());
    }

    /// <summary>
    /// RSA is preferred; the result is null when the certificate has neither an RSA nor an ECDsa
    /// private key, and both signing methods turn that into SigningKeyException.
    /// </summary>
    public AsymmetricAlgorithm GetPrivateKey(X509Certificate2 certificate)
    {
        var key = certificate.GetRSAPrivateKey();
        return key ?? (AsymmetricAlgorithm)certificate.GetECDsaPrivateKey();
    }

    /// <summary>
    /// Throws unless the element has a non-blank ID attribute. The reference URI points at the
    /// trimmed ID, so an ID of " _42 " gives "#_42". The enveloped transform is added before
    /// exclusive canonicalization, so the Signature element is removed before the content is
    /// canonicalized and digested.
    /// </summary>
    public SignedXml CreateSignedXml(XmlElement xml, AsymmetricAlgorithm privateKey, KeyInfoClause keyInfoClause, SigningOptions options)
    {
        if (xml == null)
        {
            throw new ArgumentNullException(nameof(xml));
        }

        if (privateKey == null)
        {
            throw new ArgumentNullException(nameof(privateKey));
        }

        if (keyInfoClause == null)
        {
            throw new ArgumentNullException(nameof(keyInfoClause));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        var id = xml.GetAttribute("ID");
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new SamlSigningException("Signing service attempted to sign XML element without an ID");
        }

        var signedXml = new SignedXml(xml)
        {
            SigningKey = privateKey,
            SignedInfo = 
            { 
                CanonicalizationMethod = options.CanonicalizationMethod,
                SignatureMethod = options.SignatureAlgorithm
            }
        };

        var reference = new Reference();
        reference.Uri = $"#{id.Trim()}";
        reference.DigestMethod = options.DigestAlgorithm;
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        reference.AddTransform(new XmlDsigExcC14NTransform());
        signedXml.AddReference(reference);

        var keyInfo = new KeyInfo();
        keyInfo.AddClause(keyInfoClause);
        signedXml.KeyInfo = keyInfo;

        return signedXml;
    }
}
