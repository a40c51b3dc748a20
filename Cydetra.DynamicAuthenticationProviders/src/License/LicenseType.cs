namespace Cydetra.DynamicAuthenticationProviders.License;

/// <summary>
/// Defines the type of the license.
/// </summary>
public enum LicenseType
{
    /// <summary>
    /// None is the zero value an unset licence type takes.
    /// </summary>
    None = 0,
    Production = 1,
    NonProduction = 2,
    Demo = 3
}
