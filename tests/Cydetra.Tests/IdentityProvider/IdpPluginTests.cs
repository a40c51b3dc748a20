using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Validation;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using SamlServiceProvider = Cydetra.Saml.Models.ServiceProvider;

namespace Cydetra.Tests.IdentityProvider;

public class IdpPluginTests
{
    private const string SpId = "https://sp.test/saml";

    private static IIdentityServerBuilder AddIdp(IServiceCollection services)
    {
        services.AddLogging();
        services.AddAuthentication("cookie").AddCookie("cookie");
        return services.AddIdentityServer(o => o.IssuerUri = "https://idp.test")
            .AddInMemoryClients(new[] { new Client { ClientId = SpId, ProtocolType = "saml2p", AllowedScopes = { "openid" } } })
            .AddInMemoryIdentityResources(new[] { new IdentityResource { Name = "openid", UserClaims = { "sub" } } })
            .AddSamlPlugin(o => o.SamlEndpoint = "/saml")
            .AddInMemoryServiceProviders(new[] { new SamlServiceProvider { EntityId = SpId } });
    }

    [Fact]
    public async Task AddSamlPlugin_BuildsAContainerThatValidatesOnBuild_AndPassesStartupValidation()
    {
        var services = new ServiceCollection();
        AddIdp(services);

        using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

        await provider.GetRequiredService<ISamlStartupValidator>().Validate(provider);
        using var scope = provider.CreateScope();
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        context.Request.Path = "/saml/slo";
        Assert.Equal("SamlSingleLogoutEndpoint", provider.GetRequiredService<ISamlEndpointRouter>().Find(context).GetType().Name);
    }

    [Fact]
    public async Task Metadata_PublishesTheEntityIdTheEndpointsAndTheSigningKeyOfTheKeyMaterial()
    {
        using var host = new HostBuilder().ConfigureWebHost(web => web.UseTestServer()
            .ConfigureServices(services => AddIdp(services))
            .Configure(app => app.UseIdentityServer().UseIdentityServerSamlPlugin())).Start();
        var client = host.GetTestServer().CreateClient();
        client.BaseAddress = new Uri("https://idp.test/");

        var response = await client.GetAsync("/saml/metadata");

        Assert.Equal("application/samlmetadata+xml", response.Content.Headers.ContentType.MediaType);
        var metadata = XElement.Parse(await response.Content.ReadAsStringAsync());
        XNamespace md = "urn:oasis:names:tc:SAML:2.0:metadata", ds = "http://www.w3.org/2000/09/xmldsig#";
        Assert.Equal("https://idp.test", metadata.Attribute("entityID").Value);
        var idp = metadata.Element(md + "IDPSSODescriptor");
        Assert.Contains(idp.Elements(md + "SingleSignOnService"), x => x.Attribute("Location").Value == "https://idp.test/saml/sso");
        Assert.Contains(idp.Elements(md + "SingleLogoutService"), x => x.Attribute("Location").Value == "https://idp.test/saml/slo");
        Assert.Equal("https://idp.test/saml/ars", idp.Element(md + "ArtifactResolutionService").Attribute("Location").Value);

        var signing = await host.Services.GetRequiredService<IKeyMaterialService>().GetSigningCredentialsAsync();
        var published = idp.Element(md + "KeyDescriptor").Descendants(ds + "X509Certificate").Single().Value;
        Assert.Equal(((X509SecurityKey)signing.Key).Certificate.RawData, Convert.FromBase64String(published));
    }
}
