using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

/// <summary>
/// Writes an entity descriptor as a metadata document.
/// </summary>
public interface ISamlMetadataSerializer
{
    Task<string> Serialize(SamlEntityDescriptor descriptor);
}
