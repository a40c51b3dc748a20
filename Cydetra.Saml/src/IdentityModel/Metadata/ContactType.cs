namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// The SAML contactType values; Unspecified is the unset zero value and cannot be written.
    /// </summary>
    public enum ContactType
    {
        Unspecified = 0,
        Technical,
        Support,
        Administrative,
        Billing,
        Other
    }
}
