/*
 * Fixed strings and a grace period of two months, for use in license handling.
 */
namespace Cydetra.DynamicAuthenticationProviders.License;

internal static class LicenseConstants
{
    public const string LegacyIssueDate = "01/03/2018";
    public const string LegacyOrganization = "Legacy";

    public const int GracePeriodMonths = 2;
}
