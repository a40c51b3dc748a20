/*
 * Holds one certificate store's name, location and certificate count, defaulting to the local
 * machine's personal (My) store.
 */
using System.Security.Cryptography.X509Certificates;

namespace AdminUI.Installer.UI.Models
{
    public class CertStore
    {
        public int CertCount { get; set; } 

        public StoreName Name { get; set; } = StoreName.My;

        public StoreLocation Location { get; set; } = StoreLocation.LocalMachine;
    }
}
