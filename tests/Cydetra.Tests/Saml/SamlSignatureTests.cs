using System.Security.Cryptography;
using System.Xml;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Parsers;
using Cydetra.Saml.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens.Saml2;
using Xunit;

namespace Cydetra.Tests.Saml;

public class SamlSignatureTests
{
    private static Microsoft.Extensions.DependencyInjection.ServiceProvider CreateServices() =>
        new ServiceCollection().AddLogging().AddSamlSpCoreRegistrations().BuildServiceProvider();

    [Fact]
    public async Task SignedMessage_PassesValidation_AndFailsOnceAltered()
    {
        using var certificate = TestCertificate.Create("sp.test");
        using var services = CreateServices();
        using var scope = services.CreateScope();
        var signingService = scope.ServiceProvider.GetRequiredService<ISamlSigningService>();
        var validationService = scope.ServiceProvider.GetRequiredService<ISamlSignatureValidationService>();

        var message = new SamlRequest
        {
            Id = new Saml2Id(),
            Type = "AuthnRequest",
            Version = "2.0",
            Issuer = new EntityId("https://sp.test"),
            IssueInstant = DateTime.UtcNow.ToSamlDateTimeString(),
            Destination = new Uri("https://idp.test/sso")
        }.ToXml();
        var signature = await signingService.CreateXmlSignature(message, certificate, new SigningOptions());
        message.SignMessage(signature);

        // Sent and received as text, as the bindings do.
        var received = message.OuterXml.CreateFromString().DocumentElement;
        Assert.Equal("Signature", received.ChildNodes[1].LocalName);
        Assert.True((await validationService.ValidateXmlSignature(received, new[] { certificate })).IsValid);

        received.SetAttribute("Destination", "https://attacker.test/sso");
        Assert.False((await validationService.ValidateXmlSignature(received, new[] { certificate })).IsValid);
    }

    [Fact]
    public async Task SignedSpMetadata_PassesTheMetadataSignatureCheck_AndFailsOnceAltered()
    {
        using var certificate = TestCertificate.Create("sp.test");
        using var services = CreateServices();
        using var scope = services.CreateScope();
        var context = new DefaultHttpContext();
        context.Request.Scheme = "https";
        context.Request.Host = new HostString("sp.test");
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        var options = new SamlSpOptions
        {
            EntityId = "https://sp.test",
            AcsPath = "/saml/acs",
            ProtocolBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST",
            SigningCertificate = certificate,
            MetadataOptions = new ServiceProviderMetadataOptions { CacheDuration = "PT1H" }
        };

        var metadata = await scope.ServiceProvider.GetRequiredService<ISamlFactory<IServiceProviderMetadataGenerator>>().Create(options).GenerateMetadata();
        var xml = await scope.ServiceProvider.GetRequiredService<ISamlMetadataSerializer>().Serialize(metadata);
        var validator = services.GetRequiredService<ISamlMetadataSignatureValidator>();

        Assert.Contains("Location=\"https://sp.test/saml/acs\"", xml);
        await validator.Validate(xml, requireValidMetadataSignature: true);
        await Assert.ThrowsAsync<CryptographicException>(() =>
            validator.Validate(xml.Replace("https://sp.test/saml/acs", "https://attacker.test/acs"), requireValidMetadataSignature: true));
    }
}
