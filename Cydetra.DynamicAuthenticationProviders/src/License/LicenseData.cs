/*
 * License payload read with System.Text.Json; the short JSON names map the signed license's fields
 * onto these properties.
 */
using System;
using System.Text.Json.Serialization;

namespace Cydetra.DynamicAuthenticationProviders.License
{
    public class LicenseData
    {
        [JsonPropertyName("auth")]
        public string AuthorityURL { get; set; }

        [JsonPropertyName("clients")]
        public int? MaxClients { get; set; }

        [JsonPropertyName("users")]
        public int? MaxUsers { get; set; }

        /// <summary>
        /// Null means the license has no expiry date, and the handler then checks the build date
        /// instead.
        /// </summary>
        [JsonPropertyName("exp")]
        public DateTime? ExpiryDate { get; set; }

        [JsonPropertyName("iat")]
        public DateTime DateIssued { get; set; }

        [JsonPropertyName("org")]
        public string Organisation { get; set; }

        [JsonPropertyName("aud")]
        public LicenseAudience Audience { get; set; }

        [JsonPropertyName("type")]
        public LicenseType? LicenseType { get; set; }

        /// <summary>
        /// Not read from JSON; the handler sets it when an expired AdminUI license is still inside
        /// its two-month grace window.
        /// </summary>
        [JsonIgnore]
        public bool IsInGracePeriod { get; set; }
    }
}
