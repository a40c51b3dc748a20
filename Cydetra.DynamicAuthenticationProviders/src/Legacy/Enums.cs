/*
 * Flag enums for legacy license kinds and validation results. Each base member is its own bit, and
 * the composite members are the bitwise OR of those bits, so common combinations have names.
 */
namespace Cydetra.DynamicAuthenticationProviders.Legacy;

[Flags]
public enum LegacyLicenseType
{
    /// <summary>
    /// No member has the value 0, so a default LegacyLicenseType or LegacyLicenseStatus matches
    /// none of the named values.
    /// </summary>
    Standard = 0x0002,
    UnlimitedUsers = 0x0004,
    WildcardAuthorityUrl = 0x0008,
    UnlimitedClients = 0x0010,

    UnlimitedClientsAndUsers = UnlimitedClients | UnlimitedUsers,
    UnlimitedClientsAndWildcard = WildcardAuthorityUrl | UnlimitedClients,
    UnlimitedUsersAndWildcard = WildcardAuthorityUrl | UnlimitedUsers,
    /// <summary>
    /// Example: WildcardAuthorityUrl | UnlimitedClients | UnlimitedUsers is 0x08 + 0x10 + 0x04 =
    /// 0x1C. HasFlag(UnlimitedUsers) on that value is true.
    /// </summary>
    UnlimitedClientsUsersAndWildcard = WildcardAuthorityUrl | UnlimitedClients | UnlimitedUsers,
}

[Flags]
public enum LegacyLicenseStatus
{
    Valid = 0x0002,
    InvalidUserAmount = 0x0004,
    InvalidAuthorityUrl = 0x0008,
    InvalidClientsAmount = 0x0010,
    InvalidExpiryDate = 0x0020,
    InvalidCertificate = 0x0040,
    /// <summary>
    /// Example: InvalidClientsAmount | InvalidUserAmount = 0x10 | 0x04 = 0x14. Because that exact
    /// value has a name, ToString prints InvalidClientsAndUsers and not the two separate flags.
    /// </summary>
    InvalidClientsAndUsers = InvalidClientsAmount | InvalidUserAmount,
    InvalidClientsAndAuthorityUrl = InvalidClientsAmount | InvalidAuthorityUrl,
    InvalidUsersAndAuthorityUrl = InvalidUserAmount | InvalidAuthorityUrl,
    InvalidClientsUsersAndAuthorityUrl = InvalidClientsAmount | InvalidUserAmount | InvalidAuthorityUrl,
    InvalidExpiryDateAndAuthorityUrl = InvalidExpiryDate | InvalidAuthorityUrl,
    InvalidExpiryDateUsersAndAuthorityUrl = InvalidExpiryDate | InvalidUserAmount | InvalidAuthorityUrl,
    InvalidExpiryDateAndUsers = InvalidExpiryDate | InvalidUserAmount,
    InvalidExpiryDateAndClients = InvalidExpiryDate | InvalidClientsAmount,
    InvalidExpiryDateClientsAndUsers = InvalidExpiryDate | InvalidClientsAmount | InvalidUserAmount,
    InvalidExpiryDateClientsUsersAndAuthorityUrl =
        InvalidExpiryDate | InvalidClientsAmount | InvalidUserAmount | InvalidAuthorityUrl,
    InvalidExpiryDateClientsAndAuthorityUrl = InvalidExpiryDate | InvalidClientsAmount | InvalidAuthorityUrl,
}
