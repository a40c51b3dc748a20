// Stand-in for IIS's ServerManager: it reads the sites and application pools from an XML file when it
// is made and writes them back on CommitChanges, so a later ServerManager sees committed changes.
// The file is named by the IIS_STANDIN_CONFIG environment variable, or is
// iis-standin/applicationHost.xml under the temp folder.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// The web server's configuration: its sites and application pools.
    /// </summary>
    public sealed class ServerManager : IDisposable
    {
        /// <summary>
        /// The environment variable that names the configuration file.
        /// </summary>
        public const string ConfigurationPathVariable = "IIS_STANDIN_CONFIG";

        private readonly string path;

        /// <summary>
        /// Loads the configuration as last committed.
        /// </summary>
        public ServerManager()
        {
            this.path = Environment.GetEnvironmentVariable(ConfigurationPathVariable);
            if (string.IsNullOrEmpty(this.path))
            {
                this.path = Path.Combine(Path.GetTempPath(), "iis-standin", "applicationHost.xml");
            }

            this.Sites = new SiteCollection();
            this.ApplicationPools = new ApplicationPoolCollection();
            if (!File.Exists(this.path))
            {
                return;
            }

            var root = XDocument.Load(this.path).Root;
            foreach (var pool in root.Element("applicationPools").Elements("add"))
            {
                var added = this.ApplicationPools.Add((string)pool.Attribute("name"));
                added.ManagedPipelineMode = (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), (string)pool.Attribute("managedPipelineMode"));
                added.ManagedRuntimeVersion = (string)pool.Attribute("managedRuntimeVersion");
            }

            foreach (var site in root.Element("sites").Elements("site"))
            {
                var added = new Site((string)site.Attribute("name"), (string)site.Attribute("physicalPath"))
                {
                    ServerAutoStart = (bool)site.Attribute("serverAutoStart"),
                };
                added.ApplicationDefaults.ApplicationPoolName = (string)site.Element("applicationDefaults").Attribute("applicationPool");
                foreach (var binding in site.Element("bindings").Elements("binding"))
                {
                    var hash = (string)binding.Attribute("certificateHash");
                    var addedBinding = added.Bindings.Add((string)binding.Attribute("bindingInformation"), (string)binding.Attribute("protocol"));
                    addedBinding.CertificateHash = string.IsNullOrEmpty(hash) ? null : Convert.FromBase64String(hash);
                    addedBinding.CertificateStoreName = (string)binding.Attribute("certificateStoreName");
                }

                this.Sites.Items.Add(added);
            }
        }

        /// <summary>
        /// Gets the web sites.
        /// </summary>
        public SiteCollection Sites { get; }

        /// <summary>
        /// Gets the application pools.
        /// </summary>
        public ApplicationPoolCollection ApplicationPools { get; }

        /// <summary>
        /// Saves every change made through this manager.
        /// </summary>
        public void CommitChanges()
        {
            var document = new XDocument(new XElement(
                "configuration",
                new XElement("applicationPools", this.ApplicationPools.Select(pool => new XElement(
                    "add",
                    new XAttribute("name", pool.Name),
                    new XAttribute("managedPipelineMode", pool.ManagedPipelineMode),
                    new XAttribute("managedRuntimeVersion", pool.ManagedRuntimeVersion ?? string.Empty)))),
                new XElement("sites", this.Sites.Select(site => new XElement(
                    "site",
                    new XAttribute("name", site.Name),
                    new XAttribute("physicalPath", site.PhysicalPath ?? string.Empty),
                    new XAttribute("serverAutoStart", site.ServerAutoStart),
                    new XElement("applicationDefaults", new XAttribute("applicationPool", site.ApplicationDefaults.ApplicationPoolName ?? string.Empty)),
                    new XElement("bindings", site.Bindings.Select(binding => new XElement(
                        "binding",
                        new XAttribute("protocol", binding.Protocol),
                        new XAttribute("bindingInformation", binding.BindingInformation),
                        new XAttribute("certificateHash", binding.CertificateHash == null ? string.Empty : Convert.ToBase64String(binding.CertificateHash)),
                        new XAttribute("certificateStoreName", binding.CertificateStoreName ?? string.Empty)))))))));

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.path)));
            document.Save(this.path);
        }

        /// <summary>
        /// Releases the manager; changes not committed are lost.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
