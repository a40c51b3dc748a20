namespace Cydetra.DynamicAuthenticationProviders.License;

/// <summary>
/// Checks, verifies and reads product licence strings.
/// </summary>
internal interface ILicenseHandler
{
    /// <summary>
    /// Validates the provided license for the given Licensee and Audience with Grace Period period included.
    /// </summary>
    LicenseData Validate(string licence, string licensee, LicenseAudience audience);

    /// <summary>
    /// Verifies that the provided license is authentic and the digital signature is valid.
    /// Does not include the Grace Period period.
    /// </summary>
    bool Verify(string license);

    /// <summary>
    /// Parses licence contents without reporting whether they are valid.
    /// </summary>
    LicenseData Read(string license);
}
