/*
 * Data holder for license fields: authority URL, optional client and user limits, a hard expiry
 * date, a signature, and status and type values. No validation happens here.
 */
using System;

namespace Cydetra.DynamicAuthenticationProviders.Legacy
{
    public class LegacyLicenseEntity
    {
        public string AuthorityURL { get; set; }
        public int? MaxClients { get; set; }
        public int? MaxUsers { get; set; }
        public DateTime HardExpiryDate { get; set; }
        public string Signature { get; set; }
        public LegacyLicenseStatus LicenseStatus { get; set; }
        public LegacyLicenseType LicenseType { get; set; }
    }
}
