using Cydetra.DynamicAuthenticationProviders.License;

namespace AdminUI.Installer.UI.Support
{
    /// <summary>
    /// The licence check for the AdminUI audience. A refused key throws
    /// <see cref="AdminUIInvalidLicenseException"/>, <see cref="InvalidAudienceLicenseException"/>
    /// or <see cref="LicenseExpiredException"/>, the names the licence page shows messages for.
    /// </summary>
    public class AdminUILicenseValidator : IAdminUILicenseValidator
    {
        private readonly ILicenseHandler licenseHandler = new LicenseHandler();

        public bool Verify(string license)
        {
            return this.licenseHandler.Verify(license);
        }

        /// <summary>
        /// The installer knows no licensee, so the licence is checked against its own
        /// organisation; signature, audience, build date and expiry are all checked.
        /// </summary>
        public LicenseData Validate(string license)
        {
            try
            {
                return this.licenseHandler.Validate(license, this.licenseHandler.Read(license)?.Organisation, LicenseAudience.AdminUI);
            }
            catch (InvalidLicenseException e) when (!(e is InvalidAudienceLicenseException) && !(e is LicenseExpiredException))
            {
                throw new AdminUIInvalidLicenseException(e.Message, e);
            }
        }
    }
}
