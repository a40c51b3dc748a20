using System.Collections.Generic;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The HTTPS certificate step.
    /// </summary>
    public interface ICertificateSetup : IState
    {
        /// <summary>
        /// Has no setter here, so this step can only read whether the bundle is an upgrade.
        /// </summary>
        bool BundleIsUpgrade { get; }

        string CertificateInstallationType { get; set; }

        List<Models.CertStore> LoadCertificateStores();

        void SelectCertificate(Models.CertStore store);
    }
}
