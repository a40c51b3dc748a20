using AdminUI.Installer.UI.Models;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Service that provides functions to get or create certificate information.
    /// </summary>
    public class CertificateService : ICertificateService
    {
        /// <summary>
        /// The <see cref="IShellService"/> instance with installation settings.
        /// </summary>
        private readonly IShellService shellService;

        /// <summary>
        /// A list of the cert store names that will be used to get certificate information
        /// </summary>
        public virtual List<StoreName> StoreNames { get; } = new List<StoreName>() { StoreName.My, StoreName.Root };

        /// <summary>
        /// Constructor of the <see cref="CertificateService"/> class that will set its <see cref="IShellService"/> properties.
        /// </summary>
        public CertificateService(IShellService shellService)
        {
            // Fails at construction when no shell service is given.
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
        }

        /// <summary>
        /// Assigns the <see cref="CertStore"/> and <see cref="CertificateInfo"/> information for a generated certificate to <see cref="InstallationSettings.CertificateSettings"/>.
        /// </summary>
        public void CreateGeneratedCertInfo()
        {
            // A generated certificate is always recorded as living in LocalMachine\My under
            // subject "CN=AdminUI". This method only records that; it does not create or install
            // anything.
            CertStore selectedStore = new CertStore()
            {
                Location = StoreLocation.LocalMachine,
                Name = StoreName.My
            };

            // "CertificateGenerated" and "CertificateSelected" are the only installation types set
            // in this class.
            AddCertificateInfoToSettings(selectedStore, "CN=AdminUI", "CertificateGenerated");
        }

        /// <summary>
        /// Opens the cert dialog user interface so that user can select a certificate.
        /// Assigns the <see cref="CertStore"/> and <see cref="CertificateInfo"/> information for a selected certificate to <see cref="InstallationSettings.CertificateSettings"/>.
        /// </summary>
        /// <param name="selectedStore">The <see cref="CertStore"/> instance of the selected certificate.</param>
        public string SelectCertificate(CertStore selectedStore)
        {
            if (selectedStore == null)
            {
                // A null store is rejected before any dialog is shown.
                throw new ArgumentNullException(nameof(selectedStore));
            }
            
            var serverCertificate = OpenStoreDialog(selectedStore.Name, selectedStore.Location);

            if (serverCertificate != null)
            {
                // The settings store the subject, not the friendly name, even though the friendly
                // name is what is returned for display.
                AddCertificateInfoToSettings(selectedStore, serverCertificate.Subject , "CertificateSelected");

                if(!string.IsNullOrEmpty(serverCertificate.FriendlyName))
                {
                    return serverCertificate.FriendlyName;
                }

                return serverCertificate.Subject;
            }

            // Cancelling the dialog leaves the certificate settings as they were and returns only
            // a display string.
            return "No Cert Selected";
        }

        /// <summary>
        /// Helper method to add certificate information to <see cref="InstallationSettings.CertificateSettings"/>.
        /// </summary>
        /// <param name="selectedStore">The <see cref="CertStore"/> instance of the selected certificate.</param>
        /// <param name="subjectName">The subject name of the certificate.</param>
        /// <param name="installationType">The kind of certificate installation.</param>
        private void AddCertificateInfoToSettings(CertStore selectedStore, string subjectName, string installationType)
        {
            // Store, name and type are replaced together, so an earlier choice is fully
            // overwritten.
            this.shellService.Settings.CertificateSettings.InstallationType = installationType;
            this.shellService.Settings.CertificateSettings.Store = selectedStore;
            this.shellService.Settings.CertificateSettings.Name = subjectName;
        }

        /// <summary>
        /// Virtual method to open the native Windows dialog for cert store selection.
        /// </summary>
        /// <param name="name">The <see cref="StoreName"/> certificate store name.</param>
        /// <param name="location">The <see cref="StoreLocation"/> certificate store location.</param>
        /// <returns>The selected <see cref="X509Certificate2"/> cert models; otherwise null.</returns>
        public virtual X509Certificate2 OpenStoreDialog(StoreName name, StoreLocation location)
        {
            // The dialog lists only certificates valid right now. It allows multiple selection,
            // but only the first selected certificate is used.
            X509Store store = new X509Store(name, location);
            // OpenExistingOnly throws if the store does not exist; this method does not catch
            // that, unlike GetCertStoreCount.
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection selectedCertCollections = X509Certificate2UI.SelectFromCollection(store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true), "Certificate Select", "Select a certificate from the following list to ", X509SelectionFlag.MultiSelection);
            store.Close();
            // An empty selection, such as a cancelled dialog, maps to null.
            if (selectedCertCollections.Count <= 0)
            {
                return null;
            }

            return selectedCertCollections[0];
        }

        /// <summary>
        /// Virtual method to get the amount of certs in a particular certificate store.
        /// </summary>
        /// <param name="name">The <see cref="StoreName"/> certificate store name.</param>
        /// <returns>The amount of certs in <paramref name="name"/> store.</returns>
        public virtual int GetCertStoreCount(StoreName name)
        {
            // Always counts LocalMachine. A store that cannot be opened counts as 0 instead of
            // raising an error.
            int count = 0;
            X509Store store = new X509Store(name, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.OpenExistingOnly);
                count = store.Certificates.Count;
                // Close is skipped if counting throws after Open.
                store.Close();
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
            }

            return count;
        }

        /// <summary>
        /// Loads a collection of <see cref="CertStore"/> models.
        /// </summary>
        /// <returns>A collection of <see cref="CertStore"/> models to interact with in the UI.</returns>
        public List<CertStore> LoadCertificateStores()
        {
            List<CertStore> certStores = new List<CertStore>();
            // Stores with no certificates, or that could not be opened, are left out, so the
            // result may be empty. Every entry is in LocalMachine.
            foreach (var name in StoreNames)
            {
                int certCount = GetCertStoreCount(name);
                if (certCount > 0)
                {
                    certStores.Add(new CertStore
                    {
                        CertCount = certCount,
                        Name = name,
                        Location = StoreLocation.LocalMachine
                    });
                }
            }

            return certStores;
        }
    }
}
