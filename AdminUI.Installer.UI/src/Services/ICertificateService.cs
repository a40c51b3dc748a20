using System.Collections.Generic;
using AdminUI.Installer.UI.Models;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Gets or creates the certificate information for the site.
    /// </summary>
    public interface ICertificateService
    {
        void CreateGeneratedCertInfo();

        string SelectCertificate(CertStore selectedStore);

        List<CertStore> LoadCertificateStores();
    }
}
