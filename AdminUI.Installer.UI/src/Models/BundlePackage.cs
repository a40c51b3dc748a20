/*
 * Describes one package of the bundle. It is filled from an XML element's attributes or left at
 * defaults by the internal constructor; its state and requested-state values are set separately.
 */
namespace AdminUI.Installer.UI.Models
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class BundlePackage
    {
        public string Id { get; set; }

        public string UpgradeCode { get; set; }

        public PackageState CurrentState { get; set; }

        public RequestState RequestedState { get; set; }

        public RelatedOperation RequestedOperation { get; set; }

        public Version BundleVersion { get; set; }

        public string DisplayName { get; set; }

        public string ProductCode { get; set; }

        public BundlePackage(XElement featureNode)
        {
            // Attribute names are matched without a namespace, and a missing attribute leaves its
            // property null. XML forbids repeated attribute names on one element, so
            // SingleOrDefault finds at most one.
            this.Id = featureNode.Attributes().SingleOrDefault(x => x.Name == "Package")?.Value;
            this.DisplayName = featureNode.Attributes().SingleOrDefault(x => x.Name == "DisplayName")?.Value;
            this.UpgradeCode = featureNode.Attributes().SingleOrDefault(x => x.Name == "UpgradeCode")?.Value;
            this.ProductCode = featureNode.Attributes().SingleOrDefault(x => x.Name == "ProductCode")?.Value;

            // The version is parsed only when the attribute exists. Version.Parse needs at least
            // major and minor, so "1.2" works but "1" throws and aborts construction.
            if (featureNode.Attributes().Any(x => x.Name == "Version"))
            {
                this.BundleVersion = Version.Parse(featureNode.Attributes().SingleOrDefault(x => x.Name == "Version")
                    ?.Value);
            }
        }

        internal BundlePackage()
        {
        }
    }
}
