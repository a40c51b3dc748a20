namespace Cydetra.Saml.Models;

/// <summary>
/// A validated sign-on request kept while the user signs in: the request itself, where the response
/// goes, and the client it was validated against.
/// </summary>
public class SamlSignOnRequestData
{
    public string ServiceProviderId { get; set; }
    public string BindingType { get; set; }
    public string RelayState { get; set; }

    /// <summary>
    /// The AuthnRequest XML.
    /// </summary>
    public string RequestXml { get; set; }

    public Service ResponseDestination { get; set; }

    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string ProtocolType { get; set; }
    public string RawClient { get; set; }
    public ICollection<string> AllowedScopes { get; set; }
}

/// <summary>
/// A client rebuilt from a stored sign-on request.
/// </summary>
public class SamlStoredClient : SamlClient
{
    public SamlStoredClient(SamlSignOnRequestData data)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));

        this.ClientId = data.ClientId;
        this.ClientName = data.ClientName;
        this.ProtocolType = data.ProtocolType;
        this.RawClient = data.RawClient;
        this.AllowedScopes = data.AllowedScopes ?? new HashSet<string>();
    }
}
