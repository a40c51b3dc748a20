using System.Xml.Linq;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Validation;
using Cydetra.Tests.IdentityProviderFlows;
using Duende.IdentityServer.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using SamlServiceProvider = Cydetra.Saml.Models.ServiceProvider;

namespace Cydetra.Tests.IdentityProvider;

/// <summary>
/// Checks the plug-in's registrations against a strictly validating container and its endpoint
/// routing.
/// </summary>
public class IdpPluginTests
{
    [Fact]
    public async Task AddSamlPlugin_BuildsAContainerThatValidatesOnBuild_AndPassesStartupValidation()
    {
        const string spId = "https://sp.test/saml";
        var services = new ServiceCollection().AddLogging();
        services.AddAuthentication("cookie").AddCookie("cookie");
        services.AddIdentityServer(o => o.IssuerUri = "https://idp.test")
            .AddInMemoryClients(new[] { new Client { ClientId = spId, ProtocolType = "saml2p", AllowedScopes = { "openid" } } })
            .AddInMemoryIdentityResources(new[] { new IdentityResource { Name = "openid", UserClaims = { "sub" } } })
            .AddSamlPlugin(o => o.SamlEndpoint = "/saml")
            .AddInMemoryServiceProviders(new[] { new SamlServiceProvider { EntityId = spId } });

        // ValidateOnBuild makes building throw if any registered service cannot be constructed.
        // ValidateScopes throws when a scoped service is resolved from the root.
        using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

        // The startup validator is handed the root provider.
        await provider.GetRequiredService<ISamlStartupValidator>().Validate(provider);
        using var scope = provider.CreateScope();
        // RequestServices is a scope, so scoped endpoint services resolve without tripping
        // ValidateScopes.
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        // This is the SamlEndpoint "/saml" set above plus "/slo".
        context.Request.Path = "/saml/slo";
        Assert.Equal("SamlSingleLogoutEndpoint", provider.GetRequiredService<ISamlEndpointRouter>().Find(context).GetType().Name);
    }

    [Fact]
    public async Task Metadata_PublishesTheEntityIdTheEndpointsAndTheSigningKeyOfTheKeyMaterial()
    {
        using var host = new IdpHost();

        var response = await host.SendAsync("/saml/metadata");

        Assert.Equal("application/samlmetadata+xml", response.Content.Headers.ContentType.MediaType);
        var metadata = XElement.Parse(await response.Content.ReadAsStringAsync());
        XNamespace md = "urn:oasis:names:tc:SAML:2.0:metadata", ds = "http://www.w3.org/2000/09/xmldsig#";
        Assert.Equal(IdpHost.IdpId, metadata.Attribute("entityID").Value);
        var idp = metadata.Element(md + "IDPSSODescriptor");
        Assert.Contains(idp.Elements(md + "SingleSignOnService"), x => x.Attribute("Location").Value == "https://idp.test/saml/sso");
        Assert.Contains(idp.Elements(md + "SingleLogoutService"), x => x.Attribute("Location").Value == "https://idp.test/saml/slo");
        Assert.Equal("https://idp.test/saml/ars", idp.Element(md + "ArtifactResolutionService").Attribute("Location").Value);

        var published = idp.Element(md + "KeyDescriptor").Descendants(ds + "X509Certificate").Single().Value;
        // The metadata carries the certificate as base64 DER, so raw bytes are compared rather
        // than a thumbprint string.
        Assert.Equal(host.SigningCertificate.RawData, Convert.FromBase64String(published));
    }
}
