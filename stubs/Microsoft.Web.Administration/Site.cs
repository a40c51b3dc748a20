// Stand-in for an IIS web site: its name, bindings, start mode, application defaults and the folder
// it serves.
namespace Microsoft.Web.Administration
{
    /// <summary>
    /// A web site.
    /// </summary>
    public sealed class Site
    {
        internal Site(string name, string physicalPath)
        {
            this.Name = name;
            this.PhysicalPath = physicalPath;
        }

        /// <summary>
        /// Gets or sets the site's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the site's bindings.
        /// </summary>
        public BindingCollection Bindings { get; } = new BindingCollection();

        /// <summary>
        /// Gets or sets whether the site starts with the server.
        /// </summary>
        public bool ServerAutoStart { get; set; }

        /// <summary>
        /// Gets the defaults of the site's applications.
        /// </summary>
        public ApplicationDefaults ApplicationDefaults { get; } = new ApplicationDefaults();

        internal string PhysicalPath { get; }
    }

    /// <summary>
    /// The defaults of a site's applications.
    /// </summary>
    public sealed class ApplicationDefaults
    {
        /// <summary>
        /// Gets or sets the application pool the site's applications run in.
        /// </summary>
        public string ApplicationPoolName { get; set; }
    }
}
