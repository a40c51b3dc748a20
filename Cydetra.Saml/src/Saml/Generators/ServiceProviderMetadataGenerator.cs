using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Xml;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Describes this service provider: its endpoints as absolute URLs of the current request's host,
/// its signing and encryption keys, and, when a signing certificate is set, a signature.
/// </summary>
public class ServiceProviderMetadataGenerator : BaseMetadataGenerator, IServiceProviderMetadataGenerator
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly SamlSpOptions options;

    public ServiceProviderMetadataGenerator(IHttpContextAccessor httpContextAccessor, ISamlSigningCertificateStore signingCertificateStore, SamlSpOptions options)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<SamlEntityDescriptor> GenerateMetadata()
    {
        // Endpoint URLs are built from the current request's host, so generation outside a request
        // throws.
        var httpContext = this.httpContextAccessor.HttpContext ?? throw new InvalidOperationException("Metadata can only be generated within a request");
        var signingCertificate = await this.signingCertificateStore.GetSigningCertificate();

        // The entity id comes from options, unlike the endpoints, and does not change with the
        // request host.
        var entityDescriptor = GenerateEntityDescriptor(this.options.EntityId, signingCertificate, this.options.MetadataOptions ?? new ServiceProviderMetadataOptions());

        var descriptor = new ServiceProviderSingleSignOnDescriptor
        {
            AuthenticationRequestsSigned = this.options.AuthenticationRequestsSigned,
            WantAssertionsSigned = this.options.WantAssertionsSigned
        };
        descriptor.ProtocolsSupported.Add(new Uri(SamlConstants.NameSpaces.Protocol.NamespaceName));

        await AddSigningKeys(descriptor, signingCertificate, this.signingCertificateStore);

        if (this.options.EncryptionCertificate != null)
        {
            // The encryption key is published only when a certificate is configured. It is marked
            // for encryption so it is not taken as a signing key.
            descriptor.Keys.Add(new KeyDescriptor(new KeyInfo(this.options.EncryptionCertificate)) { Use = KeyType.Encryption });
        }

        // The artifact resolution and SLO endpoints are published only when their paths are
        // configured. Otherwise the metadata omits them entirely.
        if (this.options.ArsPath.HasValue)
        {
            descriptor.ArtifactResolutionServices.Add(0, new IndexedEndpoint(0, new Uri(SamlConstants.BindingUris.Soap), new Uri(this.options.GetSamlArsEndpoint(httpContext))) { IsDefault = true });
        }

        if (this.options.SloPath.HasValue)
        {
            var sloEndpoint = new Uri(this.options.GetSamlSloEndpoint(httpContext));
            // One SLO URL is advertised for both Redirect and POST.
            descriptor.SingleLogoutServices.Add(new ProtocolEndpoint(new Uri(SamlConstants.BindingUris.HttpRedirect), sloEndpoint));
            descriptor.SingleLogoutServices.Add(new ProtocolEndpoint(new Uri(SamlConstants.BindingUris.HttpPost), sloEndpoint));
        }

        // A blank ProtocolBinding defaults the ACS to HTTP-POST. There is always exactly one ACS,
        // at index 0 and marked default.
        var acsBinding = string.IsNullOrWhiteSpace(this.options.ProtocolBinding) ? SamlConstants.BindingUris.HttpPost : this.options.ProtocolBinding;
        descriptor.AssertionConsumerServices.Add(0, new IndexedEndpoint(0, new Uri(acsBinding), new Uri(this.options.GetSamlSpAcsEndpoint(httpContext))) { IsDefault = true });

        entityDescriptor.RoleDescriptors.Add(descriptor);
        return entityDescriptor;
    }
}
