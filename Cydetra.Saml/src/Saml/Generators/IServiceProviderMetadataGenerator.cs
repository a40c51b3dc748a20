using Cydetra.Saml.Models;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates the service provider's metadata.
/// </summary>
public interface IServiceProviderMetadataGenerator
{
    Task<SamlEntityDescriptor> GenerateMetadata();
}
