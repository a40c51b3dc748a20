using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AdminUI.Installer.UI.Services;

namespace AdminUI.Installer.CustomActions
{
    public class CreateCertificateService
    {
        private readonly DateTimeOffsetWrapper _dateTimeOffsetWrapper;

        public CreateCertificateService(DateTimeOffsetWrapper dateTimeOffsetWrapper)
        {
            _dateTimeOffsetWrapper = dateTimeOffsetWrapper ?? throw new ArgumentNullException(nameof(dateTimeOffsetWrapper));
        }

        public virtual X509Certificate2 CreateCertificate(List<string> hostNames)
        {
            if (hostNames == null)
            {
                throw new ArgumentNullException(nameof(hostNames));
            }

            // The key exists only for this block; the exported and reimported copy below is what
            // keeps the private key.
            using (RSA rsaKey = RSA.Create(3072))
            {
                var certReq = new CertificateRequest("CN=AdminUI", rsaKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

                // Basic constraint as RFC 5280 section 4.2.1.9
                certReq.CertificateExtensions.Add(
                    new X509BasicConstraintsExtension(false, false, 0, false));

                // Key usage extension as RFC 5280 section 4.2.1.3
                certReq.CertificateExtensions.Add(
                    new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature, false));

                // Subject Alternative Names
                AddSansToRequest(hostNames, certReq);

                // Subject Key Identifier extension as RFC 5280 section 4.2.1.2
                certReq.CertificateExtensions.Add(
                    new X509SubjectKeyIdentifierExtension(certReq.PublicKey, false));

                // Starting one day back allows for clock skew between machines; the certificate
                // expires 30 days after install.
                X509Certificate2 cert = certReq.CreateSelfSigned(
                                                DateTimeOffset.UtcNow.AddDays(-1),
                                                DateTimeOffset.UtcNow.AddDays(30));

                cert.FriendlyName = "AdminUI Demo Website Certificate";

                // Reloading from PFX with MachineKeySet and PersistKeySet keeps the private key in
                // the machine key store, so IIS can use it once the certificate is added to
                // LocalMachine.
                var certAndKey = new X509Certificate2(cert.Export(X509ContentType.Pfx), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable |
                                X509KeyStorageFlags.PersistKeySet);

                return certAndKey;
            }
        }

        public List<string> GenerateHostList(string uiHostName, string idsHostName, string installSample)
        {
            var hostnameList = new List<string>
            {
                uiHostName
            };

            if (installSample == "True" && idsHostName != uiHostName && !string.IsNullOrWhiteSpace(idsHostName))
            {
                hostnameList.Add(idsHostName);
            }

            return hostnameList;
        }

        public virtual void AddSansToRequest(List<string> hostNames, CertificateRequest req)
        {
            var sanBuilder = new SubjectAlternativeNameBuilder();
            // The fixed name AdminUI always goes into the SAN list, alongside the CN.
            sanBuilder.AddDnsName("AdminUI");

            // This removes blank entries from the caller's list itself, not from a copy.
            hostNames.RemoveAll(hostName => string.IsNullOrWhiteSpace(hostName));
            hostNames.ForEach(hostName => sanBuilder.AddDnsName(hostName));

            req.CertificateExtensions.Add(sanBuilder.Build());
        }

        public void TrustCertificate(X509Certificate2 certificate, StoreName storeName)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }
    }
}
