using System;
using Cydetra.DynamicAuthenticationProviders.License;

namespace AdminUI.Installer.UI.Support
{
    /// <summary>
    /// An AdminUI licence key that is not valid; the message tells why.
    /// </summary>
    public class AdminUIInvalidLicenseException : InvalidLicenseException
    {
        public AdminUIInvalidLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
