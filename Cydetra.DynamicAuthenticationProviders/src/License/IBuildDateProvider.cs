namespace Cydetra.DynamicAuthenticationProviders.License;

/// <summary>
/// Provides the product build date.
/// </summary>
internal interface IBuildDateProvider
{
    //
    // Summary:
    //     Attempts to get the date of the build.
    //
    // Parameters:
    //   buildDate:
    //     The date of the build.
    //
    // Returns:
    //     true if the date of the build is determined; otherwise, false.
    bool TryGetBuildDate(out DateTime buildDate);
}
