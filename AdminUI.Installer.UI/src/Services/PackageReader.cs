/*
 * Builds the bundle's package list from BootstrapperApplicationData.xml, read from the folder that
 * holds this assembly. Each WixPackageProperties element in the WiX bootstrapper-data namespace
 * becomes one BundlePackage.
 */
using AdminUI.Installer.UI.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AdminUI.Installer.UI.Services
{
    public class PackageReader : IPackageReader
    {

        /// <summary>
        /// Every element lookup in the manifest is qualified with this namespace, so unqualified
        /// names would match nothing.
        /// </summary>
        public static readonly XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public virtual List<BundlePackage> LoadPackages()
        {
            return ApplicationData.Descendants(ManifestNamespace + "WixPackageProperties").Select(x => new BundlePackage(x)).ToList();
        }

        /// <summary>
        /// The file is reopened and parsed on every access.
        /// </summary>
        private XElement ApplicationData
        {
            get
            {
                var path = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "BootstrapperApplicationData.xml");
                using (var reader = new StreamReader(path))
                {
                    return XDocument.Parse(reader.ReadToEnd()).Element(ManifestNamespace + "BootstrapperApplicationData");
                }
            }
        }
    }

   
}
