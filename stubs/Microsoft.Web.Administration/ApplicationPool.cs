// Stand-in for an IIS application pool, the collection of pools and the pool's pipeline mode.
using System;
using System.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// How a pool hands requests to managed code.
    /// </summary>
    public enum ManagedPipelineMode
    {
        /// <summary>The integrated pipeline.</summary>
        Integrated,

        /// <summary>The classic pipeline.</summary>
        Classic,
    }

    /// <summary>
    /// A pool of worker processes that sites run in.
    /// </summary>
    public sealed class ApplicationPool
    {
        /// <summary>
        /// Gets or sets the pool's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the pipeline mode.
        /// </summary>
        public ManagedPipelineMode ManagedPipelineMode { get; set; }

        /// <summary>
        /// Gets or sets the version of the managed runtime the pool loads.
        /// </summary>
        public string ManagedRuntimeVersion { get; set; }
    }

    /// <summary>
    /// The application pools of the server.
    /// </summary>
    public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        /// <summary>
        /// Gets the pool of that name, or null.
        /// </summary>
        public ApplicationPool this[string name] => this.Items.FirstOrDefault(pool => pool.Name == name);

        /// <summary>
        /// Adds a pool.
        /// </summary>
        public ApplicationPool Add(string name)
        {
            if (this[name] != null)
            {
                throw new ArgumentException("An application pool named '" + name + "' already exists.", nameof(name));
            }

            var pool = new ApplicationPool { Name = name };
            this.Items.Add(pool);
            return pool;
        }
    }
}
