/*
 * Loads one X.509 certificate, embedded as a manifest resource in this assembly, once in the
 * constructor and hands out its RSA public key for license signature checks. The resource stream
 * is first copied into a byte array, because the certificate constructor used here takes raw
 * bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.DynamicAuthenticationProviders.Certificate
{
    internal class EmbeddedCertificateStore : ICertificateStore
    {
        private readonly X509Certificate2 cert;

        public EmbeddedCertificateStore()
        {
            Assembly thisAssembly = typeof(EmbeddedCertificateStore).Assembly;
            string certificateName = thisAssembly.GetManifestResourceNames()
                                                .Single(rn => rn.EndsWith(".gateway.cer"));
            using (Stream stream = thisAssembly.GetManifestResourceStream(certificateName))
            {
                this.cert = new X509Certificate2(ReadStream(stream));
            }
        }

        public RSA GetPublicKey()
        {
            return this.cert.GetRSAPublicKey();
        }

        public RSA GetPrivateKey()
        {
            throw new NotImplementedException();
        }

        private static byte[] ReadStream(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Copies in 16 KB chunks until Read returns 0, which marks the end of the stream.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
