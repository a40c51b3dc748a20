namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// The use of a key descriptor; Unspecified writes no use attribute, meaning both uses.
    /// </summary>
    public enum KeyType
    {
        Unspecified = 0,
        Signing,
        Encryption
    }
}
