using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// What a generated metadata document says about its validity, organization and contacts.
/// </summary>
public class MetadataOptions
{
    /// <summary>
    /// An XML duration, such as PT1H.
    /// </summary>
    public string CacheDuration { get; set; }

    /// <summary>
    /// Seconds from generation until the document's validUntil; none when null.
    /// </summary>
    public int? ValidUntilInterval { get; set; }

    public OrganizationDetails OrganizationDetails { get; set; }

    public ICollection<ContactDetails> ContactDetails { get; set; }
}

/// <summary>
/// The organization published in metadata.
/// </summary>
public class OrganizationDetails
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public Uri Url { get; set; }
}

/// <summary>
/// A contact person published in metadata.
/// </summary>
public class ContactDetails
{
    public string GivenName { get; set; }
    public string Surname { get; set; }
    public string Company { get; set; }
    public ContactType Type { get; set; }
    public List<string> EmailAddresses { get; set; } = new();
    public List<string> TelephoneNumbers { get; set; } = new();
}
