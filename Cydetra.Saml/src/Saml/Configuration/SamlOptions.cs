namespace Cydetra.Saml.Configuration;

/// <summary>
/// Settings shared by the service provider and the identity provider.
/// </summary>
public class SamlOptions
{
    /// <summary>
    /// Seconds a message's IssueInstant may lie in the future.
    /// </summary>
    public int TimeComparisonTolerance { get; set; }

    /// <summary>
    /// How long after its IssueInstant a message is still trusted.
    /// </summary>
    public TimeSpan MessageTrustLength { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The binding (HTTP-Redirect or HTTP-POST) by which artifacts are delivered.
    /// </summary>
    public string ArtifactDeliveryBindingType { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";

    /// <summary>
    /// How long an issued artifact can be resolved.
    /// </summary>
    public TimeSpan ArtifactLifeTime { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Whether received messages are written to the debug log.
    /// </summary>
    public bool LogSamlMessages { get; set; }
}
