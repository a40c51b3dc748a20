using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace Cydetra.Saml.Extensions;

/// <summary>
/// The RSA signature descriptions used to sign and check redirect binding signatures.
/// </summary>
public static class CryptographyExtensions
{
    /// <summary>
    /// The signature description for an XML-DSig RSA signature method URI (SHA-1, SHA-256,
    /// SHA-384 or SHA-512); null for any other algorithm.
    /// </summary>
    public static SignatureDescription SignatureDescriptionParser(string signatureAlgorithm)
    {
        // Only these four RSA URIs are recognised. Callers must treat null as an unsupported
        // algorithm.
        return signatureAlgorithm switch
        {
            SignedXml.XmlDsigRSASHA1Url => new RsaPkcs1SignatureDescription(HashAlgorithmName.SHA1),
            SignedXml.XmlDsigRSASHA256Url => new RsaPkcs1SignatureDescription(HashAlgorithmName.SHA256),
            SignedXml.XmlDsigRSASHA384Url => new RsaPkcs1SignatureDescription(HashAlgorithmName.SHA384),
            SignedXml.XmlDsigRSASHA512Url => new RsaPkcs1SignatureDescription(HashAlgorithmName.SHA512),
            _ => null
        };
    }

    private sealed class RsaPkcs1SignatureDescription : SignatureDescription
    {
        private readonly HashAlgorithmName hashAlgorithm;

        public RsaPkcs1SignatureDescription(HashAlgorithmName hashAlgorithm)
        {
            this.hashAlgorithm = hashAlgorithm;
            KeyAlgorithm = typeof(RSA).FullName;
            DigestAlgorithm = hashAlgorithm.Name;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        public override HashAlgorithm CreateDigest()
        {
            // Any name not listed falls through to SHA-512. Only the parser creates this private
            // class, so only the four supported hashes reach this point.
            return this.hashAlgorithm.Name switch
            {
                "SHA1" => SHA1.Create(),
                "SHA256" => SHA256.Create(),
                "SHA384" => SHA384.Create(),
                _ => SHA512.Create()
            };
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            var formatter = new RSAPKCS1SignatureFormatter(key);
            // The hash name must match the digest from CreateDigest. The PKCS#1 padding embeds
            // that hash's identifier, and a mismatch makes every signature fail verification.
            formatter.SetHashAlgorithm(this.hashAlgorithm.Name);
            return formatter;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            var deformatter = new RSAPKCS1SignatureDeformatter(key);
            // The same hash rule applies when checking a signature.
            deformatter.SetHashAlgorithm(this.hashAlgorithm.Name);
            return deformatter;
        }
    }
}
