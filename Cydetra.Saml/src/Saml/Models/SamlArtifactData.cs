using System;

namespace Cydetra.Saml.Models
{
    /// <summary>
    /// Represents information about a SAML artifact.
    /// </summary>
    public class SamlArtifactData
    {
        /// <summary>
        /// Gets or sets the entity id.
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// Gets or sets the type of this SAML message.
        /// </summary>
        public string MessageType { get; set; }

        /// <summary>
        /// Gets or sets the SAML message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the expiration.
        /// </summary>
        public DateTime Expiration { get; set; }
    }
}
