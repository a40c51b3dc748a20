// Stand-in for Windows Installer's session (the handle an installing MSI passes to each custom
// action): installer properties by name and the installer log. It holds the properties in memory and
// writes the log to a TextWriter.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// The running installation as a custom action sees it: its properties and its log.
    /// </summary>
    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly TextWriter log;

        /// <summary>
        /// Creates a session that writes its log to the console.
        /// </summary>
        public Session()
            : this(Console.Out)
        {
        }

        /// <summary>
        /// Creates a session that writes its log to the given writer.
        /// </summary>
        public Session(TextWriter log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Gets or sets an installer property. A property that was never set reads as an empty string,
        /// as in Windows Installer.
        /// </summary>
        public string this[string property]
        {
            get
            {
                if (property == null)
                {
                    throw new ArgumentNullException(nameof(property));
                }

                return this.properties.TryGetValue(property, out var value) ? value : string.Empty;
            }

            set
            {
                if (property == null)
                {
                    throw new ArgumentNullException(nameof(property));
                }

                this.properties[property] = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Writes a line to the installer log.
        /// </summary>
        public void Log(string msg)
        {
            this.log.WriteLine(msg);
        }
    }
}
