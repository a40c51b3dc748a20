/*
 * Signing credentials built from an X.509 certificate that also keep the certificate itself
 * available to callers.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;

namespace Cydetra.IdentityModel.Tokens
{
    public class X509SigningCredentials : SigningCredentials
    {
        public X509Certificate2 Certificate { get; }

        /// <summary>
        /// Without explicit algorithms, RSA-SHA256 signing with a SHA-256 digest is used. The other
        /// constructor lets the caller choose both.
        /// </summary>
        public X509SigningCredentials(X509Certificate2 certificate)
            : base(new X509SecurityKey(certificate), SecurityAlgorithms.RsaSha256Signature, SecurityAlgorithms.Sha256Digest)
        {
            this.Certificate = certificate;
        }

        public X509SigningCredentials(X509Certificate2 certificate, string algorithm, string digest)
            : base(new X509SecurityKey(certificate), algorithm, digest)
        {
            this.Certificate = certificate;
        }
    }
}
