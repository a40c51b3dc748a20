using Cydetra.DynamicAuthenticationProviders.License;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Checks the AdminUI licence key the user enters.
    /// </summary>
    public interface ILicenseValidation
    {
        bool Validate(string licenseKey);

        LicenseData GetLicenseData(string licenseKey);
    }
}
