/*
 * Mutable model of an installer bundle built on the WiX bootstrapper types. Setting BundledVersion
 * raises BundleVersionUpdated so that listeners can react to the new version.
 */
namespace AdminUI.Installer.UI.Models
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class Bundle
    {
        private Version bundledVersion;

        public event EventHandler BundleVersionUpdated;

        public string ProductCode { get; set; }

        public Version InstalledVersion { get; set; }

        public Version BundledVersion
        {
            get => this.bundledVersion;
            set
            {
                this.bundledVersion = value;
                // Raised on every assignment, even of an equal value or null, and only after the
                // field is updated, so handlers read the new version.
                this.BundleVersionUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public RelatedOperation RequestedOperation { get; set; }

        public RelationType RelationType { get; set; }

        public List<BundlePackage> Packages { get; set; }

        public bool AcceptedEula { get; set; }
    }
}
