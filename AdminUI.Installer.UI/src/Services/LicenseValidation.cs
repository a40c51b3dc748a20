/*
 * Checks a license key and, when no authority hostname has been entered, fills the authority
 * scheme, host and port in the shared settings from the URL carried in the license. Any failure
 * inside Validate ends as false, with the reason written to the installer log; GetLicenseData does
 * no such catching.
 */
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Support;
using Cydetra.DynamicAuthenticationProviders.License;
using System;

namespace AdminUI.Installer.UI.Services
{
    public class LicenseValidation : ILicenseValidation
    {
        private readonly IShellService shellService;

        public LicenseValidation(IShellService shellService)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
        }

        public bool Validate(string licenseKey)
        {
            // Logs only whether a key was given, not the key itself.
            shellService.Log("License: " + (string.IsNullOrEmpty(licenseKey) ? "none" : "supplied"));
            if (string.IsNullOrEmpty(licenseKey)) return false;
            try
            {
                var validator = this.CreateHandler();

                // A key that fails Verify returns false without its data being read.
                if (validator.Verify(licenseKey))
                {
                    var validationData = validator.Validate(licenseKey);

                    // A hostname already set is kept. If the license URL is not a well-formed
                    // absolute URI, scheme and host become empty and the port becomes 0.
                    if (string.IsNullOrEmpty(shellService.Settings.AuthoritySettings.Hostname))
                    {
                        UrlHelper.Deconstructor(validationData.AuthorityURL,
                            (settings, scheme) => settings.Scheme = scheme,
                            (settings, host) => settings.Hostname = host,
                            (settings, port) => settings.Port = port,
                            shellService.Settings.AuthoritySettings);
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                // Exceptions from creating the validator or checking the key are logged here, and
                // the method returns false.
                shellService.Log("Invalid License: " + exc.Message);
            }
            return false;
        }
        /// <summary>
        /// Unlike Validate, exceptions from the validator reach the caller.
        /// </summary>
        public LicenseData GetLicenseData(string licenseKey)
        {
            return CreateHandler().Validate(licenseKey);
        }

        /// <summary>
        /// A subclass can override this to supply a different validator.
        /// </summary>
        protected virtual IAdminUILicenseValidator CreateHandler()
        {
            return new AdminUILicenseValidator();
        }
    }
}
