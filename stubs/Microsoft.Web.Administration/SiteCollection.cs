// Stand-in for IIS's collection of web sites.
using System;
using System.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// The web sites of the server.
    /// </summary>
    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        /// <summary>
        /// Gets the site of that name, or null.
        /// </summary>
        public Site this[string name] => this.Items.FirstOrDefault(site => site.Name == name);

        /// <summary>
        /// Adds a site with one binding, serving the given folder.
        /// </summary>
        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            if (this[name] != null)
            {
                throw new ArgumentException("A site named '" + name + "' already exists.", nameof(name));
            }

            var site = new Site(name, physicalPath);
            site.Bindings.Add(bindingInformation, bindingProtocol);
            this.Items.Add(site);
            return site;
        }
    }
}
