/*
 * Supplies the header's two version strings. InstallerVersion is read once, in the constructor,
 * from the assembly that contains HeaderMain. PackageVersion stays null until Bundle raises
 * BundleVersionUpdated, and from then on it holds BundledVersion as text.
 */
using AdminUI.Installer.UI.Models;
using System;
using System.Reflection;

namespace AdminUI.Installer.UI.Views.Header
{
    public class HeaderMainViewModel : BindableViewModel
    {
        private readonly Bundle bundle;
        private string packageVersion;
        private string installerVersion;

        public HeaderMainViewModel(Bundle bundle)
        {
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            bundle.BundleVersionUpdated += BundleOnBundleVersionUpdated;
            InstallerVersion = Assembly.GetAssembly(typeof(HeaderMain)).GetName().Version.ToString();
        }

        /// <summary>
        /// Runs on every update event, so the shown package version tracks the latest
        /// BundledVersion.
        /// </summary>
        private void BundleOnBundleVersionUpdated(object sender, EventArgs e)
        {
            PackageVersion = bundle.BundledVersion.ToString();
        }

        public string PackageVersion
        {
            get => packageVersion;
            set => SetProperty(ref packageVersion, value);
        }

        public string InstallerVersion
        {
            get => installerVersion;
            set => SetProperty(ref installerVersion, value);
        }
    }
}
