using System;

namespace Cydetra.Saml.EntityFramework.Entities;

/// <summary>
/// Represents a artifact data
/// </summary>
public class SamlArtifactData
{
    /// <summary>
    /// The key
    /// </summary>
    public string? Key { get; set; }
    /// <summary>
    /// The entity id
    /// </summary>
    public string? EntityId { get; set; }
    /// <summary>
    /// The message type
    /// </summary>
    public string? MessageType { get; set; }
    /// <summary>
    /// The message
    /// </summary>
    public string? Message { get; set; }
    /// <summary>
    /// The creation time
    /// </summary>
    public DateTime CreationTime { get; set; }
    /// <summary>
    /// The expiration
    /// </summary>
    public DateTime Expiration { get; set; }
}
