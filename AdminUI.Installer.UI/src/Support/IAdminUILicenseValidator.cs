using Cydetra.DynamicAuthenticationProviders.License;

namespace AdminUI.Installer.UI.Support
{
    /// <summary>
    /// Checks an AdminUI licence key.
    /// </summary>
    public interface IAdminUILicenseValidator
    {
        /// <summary>
        /// True when the key's signature is valid.
        /// </summary>
        bool Verify(string license);

        /// <summary>
        /// Returns the licence's data, or throws when the key is not a valid AdminUI licence.
        /// </summary>
        LicenseData Validate(string license);
    }
}
