/*
 * Checks the configured SAML licensee and license key against a license handler held in one static
 * field. ResetCache replaces that handler with a new instance.
 */
using Cydetra.DynamicAuthenticationProviders.License;

namespace Cydetra.Saml.Hosting;

internal static class LicensingService
{
    private static ILicenseHandler licenseHandler = new CachingLicenseHandler();

    /// <summary>
    ///     Resets cache.
    /// </summary>
    internal static void ResetCache()
    {
        // Later VerifyLicenseKey calls use the new instance in place of the one held before.
        licenseHandler = new CachingLicenseHandler();
    }

    internal static void VerifyLicenseKey(string licensee, string licenseKey)
    {
        // Blank values are rejected before the handler is reached, with an InvalidLicenseException
        // naming the missing setting.
        if (string.IsNullOrWhiteSpace(licensee)) throw new InvalidLicenseException("Licensee has not been configured in SAML options");

        if (string.IsNullOrWhiteSpace(licenseKey)) throw new InvalidLicenseException("License key has not been configured in SAML options");
        
        licenseHandler.Validate(licenseKey, licensee, LicenseAudience.SAML2P);
    }
}
