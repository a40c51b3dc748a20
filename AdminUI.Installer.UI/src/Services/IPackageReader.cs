using System.Collections.Generic;
using AdminUI.Installer.UI.Models;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Reads the packages the bundle carries.
    /// </summary>
    public interface IPackageReader
    {
        List<BundlePackage> LoadPackages();
    }
}
