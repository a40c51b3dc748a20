using Cydetra.Saml.Models;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Describes the identity provider in SAML metadata.
/// </summary>
public interface IIdentityProviderMetadataGenerator
{
    Task<SamlEntityDescriptor> GenerateMetadata();
}
