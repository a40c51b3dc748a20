using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Describes this identity provider: its issuer as entity id, its SSO, SLO and artifact resolution
/// endpoints under the host's root URL, and its signing keys; signed when there is a signing certificate.
/// </summary>
public class IdentityProviderMetadataGenerator : BaseMetadataGenerator, IIdentityProviderMetadataGenerator
{
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly SamlIdpOptions options;

    public IdentityProviderMetadataGenerator(ISamlSigningCertificateStore signingCertificateStore, ISamlPathConfiguration pathConfiguration, SamlIdpOptions options)
    {
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<SamlEntityDescriptor> GenerateMetadata()
    {
        // The certificate may be null. Both the entity descriptor and the signing keys receive it
        // as it is.
        var signingCertificate = await this.signingCertificateStore.GetSigningCertificate();
        // A null MetadataOptions falls back to default options.
        var entityDescriptor = GenerateEntityDescriptor(this.pathConfiguration.IssuerUri, signingCertificate, this.options.MetadataOptions ?? new MetadataOptions());

        var descriptor = new IdentityProviderSingleSignOnDescriptor
        {
            WantAuthenticationRequestsSigned = this.options.WantAuthenticationRequestsSigned
        };
        // This is the SAML 2.0 protocol namespace, advertised as the protocol the role supports.
        descriptor.ProtocolsSupported.Add(new Uri(SamlConstants.NameSpaces.Protocol.NamespaceName));

        await AddSigningKeys(descriptor, signingCertificate, this.signingCertificateStore);

        var rootUrl = this.pathConfiguration.RootUrl;
        // SSO and SLO each use one URL for both Redirect and POST. The endpoint tells the binding
        // apart from the request itself.
        var sso = new Uri(this.options.GetEndpointUrl(rootUrl, "sso"));
        var slo = new Uri(this.options.GetEndpointUrl(rootUrl, "slo"));
        descriptor.SingleSignOnServices.Add(new ProtocolEndpoint(new Uri(SamlConstants.BindingUris.HttpRedirect), sso));
        descriptor.SingleSignOnServices.Add(new ProtocolEndpoint(new Uri(SamlConstants.BindingUris.HttpPost), sso));
        descriptor.SingleLogoutServices.Add(new ProtocolEndpoint(new Uri(SamlConstants.BindingUris.HttpRedirect), slo));
        descriptor.SingleLogoutServices.Add(new ProtocolEndpoint(new Uri(SamlConstants.BindingUris.HttpPost), slo));
        // There is a single artifact resolution service over SOAP, at index 0 and marked default.
        descriptor.ArtifactResolutionServices.Add(0, new IndexedEndpoint(0, new Uri(SamlConstants.BindingUris.Soap), new Uri(this.options.GetEndpointUrl(rootUrl, "ars"))) { IsDefault = true });
        // Only the configured default NameID format is advertised.
        descriptor.NameIdentifierFormats.Add(new Uri(this.options.DefaultNameIdFormat));

        entityDescriptor.RoleDescriptors.Add(descriptor);
        return entityDescriptor;
    }
}
