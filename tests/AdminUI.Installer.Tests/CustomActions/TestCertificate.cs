using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using X509CertificateBuilder = Mono.Security.X509.X509CertificateBuilder;

namespace AdminUI.Installer.Tests.CustomActions
{
    /// <summary>
    /// One self-signed certificate for the test run, valid from yesterday to tomorrow, made with Mono's
    /// builder: Mono's CertificateRequest is not supported.
    /// </summary>
    internal static class TestCertificate
    {
        /// <summary>
        /// The subject is unique per run and never equals "CN=AdminUI", so CertificateTests does
        /// not count this certificate.
        /// </summary>
        public static readonly string Subject = "CN=AdminUI Test " + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Lazy builds the certificate once, on first use, so every test adds and removes the same
        /// thumbprint.
        /// </summary>
        private static readonly Lazy<X509Certificate2> Made = new Lazy<X509Certificate2>(() =>
        {
            // The key is disposed after signing. The X509Certificate2 is built from the signed
            // bytes alone and holds no private key.
            using (var key = new RSACryptoServiceProvider(1024))
            {
                var builder = new X509CertificateBuilder(3)
                {
                    SerialNumber = Guid.NewGuid().ToByteArray(),
                    IssuerName = Subject,
                    SubjectName = Subject,
                    SubjectPublicKey = key,
                    NotBefore = DateTime.UtcNow.AddDays(-1),
                    NotAfter = DateTime.UtcNow.AddDays(1),
                    Hash = "SHA256",
                };
                return new X509Certificate2(builder.Sign(key));
            }
        });

        public static X509Certificate2 Certificate => Made.Value;

        public static void Remove(X509Certificate2 certificate, StoreName name, StoreLocation location)
        {
            var store = new X509Store(name, location);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(certificate);
            store.Close();
        }
    }
}
