namespace Cydetra.Saml;

/// <summary>
/// The Content-Security-Policy sent with auto-post pages.
/// </summary>
public class SamlCspOptions
{
    /// <summary>
    /// Level One also allows 'unsafe-inline' for browsers that do not know script hashes.
    /// </summary>
    public SamlCspLevel Level { get; set; } = SamlCspLevel.Two;

    /// <summary>
    /// Also sends the X-Content-Security-Policy header of older browsers.
    /// </summary>
    public bool AddDeprecatedHeader { get; set; }
}

/// <summary>
/// Content-Security-Policy levels.
/// </summary>
public enum SamlCspLevel
{
    One,
    Two
}
