/*
 * Returns one fixed package named "AdminUI" in the Absent state instead of reading packages from
 * BootstrapperApplicationData.xml.
 */
using AdminUI.Installer.UI.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Collections.Generic;

namespace AdminUI.Installer.UI.Services
{
    public class DebugPackageReader : PackageReader
    {
        public override List<BundlePackage> LoadPackages()
        {
            return new List<BundlePackage>() { new BundlePackage() { DisplayName = "AdminUI", CurrentState = PackageState.Absent } };
        }
    }
}
