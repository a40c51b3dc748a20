// Stand-in for an IIS site binding and the collection of a site's bindings.
using System;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// How a site is reached: protocol, "IP:port:host" and, for https, its certificate.
    /// </summary>
    public sealed class Binding
    {
        /// <summary>
        /// Gets the protocol, such as http or https.
        /// </summary>
        public string Protocol { get; internal set; }

        /// <summary>
        /// Gets or sets the binding as "IP:port:host".
        /// </summary>
        public string BindingInformation { get; set; }

        /// <summary>
        /// Gets or sets the hash of the certificate an https binding uses.
        /// </summary>
        public byte[] CertificateHash { get; set; }

        /// <summary>
        /// Gets or sets the name of the store that holds that certificate.
        /// </summary>
        public string CertificateStoreName { get; set; }
    }

    /// <summary>
    /// The bindings of a site.
    /// </summary>
    public sealed class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        /// <summary>
        /// Adds a binding.
        /// </summary>
        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            if (bindingInformation == null)
            {
                throw new ArgumentNullException(nameof(bindingInformation));
            }

            if (bindingProtocol == null)
            {
                throw new ArgumentNullException(nameof(bindingProtocol));
            }

            var binding = new Binding { BindingInformation = bindingInformation, Protocol = bindingProtocol };
            this.Items.Add(binding);
            return binding;
        }
    }
}
