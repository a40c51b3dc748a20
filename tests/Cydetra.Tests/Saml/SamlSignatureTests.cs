using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Caching;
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
using EncryptionMethod = System.Security.Cryptography.Xml.EncryptionMethod;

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
    public async Task EncryptedAssertion_WithItsEncryptedKeyBesideTheEncryptedData_IsDecrypted()
    {
        using var certificate = TestCertificate.Create("sp.test");
        using var services = CreateServices();
        using var aes = Aes.Create();
        var assertion = "<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_a\"/>".CreateFromString().DocumentElement;
        var data = new EncryptedData
        {
            Type = EncryptedXml.XmlEncElementUrl, EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url),
            CipherData = new CipherData(new EncryptedXml().EncryptData(assertion, aes, false))
        };
        var key = new EncryptedKey
        {
            EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl),
            CipherData = new CipherData(EncryptedXml.EncryptKey(aes.Key, certificate.GetRSAPublicKey(), true))
        };
        var encrypted = ("<saml:EncryptedAssertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\">"
            + data.GetXml().OuterXml + key.GetXml().OuterXml + "</saml:EncryptedAssertion>").CreateFromString().DocumentElement;

        var decrypted = await services.GetRequiredService<ISamlDecryptionService>().DecryptXml(encrypted, certificate.GetRSAPrivateKey());

        Assert.Equal("_a", decrypted.GetAttribute("ID"));
    }

    [Fact]
    public async Task SameMessageIdTwiceAtOnce_IsReportedAsReplayedOnce()
    {
        var service = new ReplayDetectionService(new SlowReplayCache());

        var results = await Task.WhenAll(service.IsReplayed("_id"), service.IsReplayed("_id"));

        Assert.Equal(new[] { false, true }, results.OrderBy(x => x));
    }

    [Fact]
    public void IndexedEndpoints_WithNoneMarkedDefault_GiveTheFirstUnmarkedOne()
    {
        var endpoints = new IndexedCollectionWithDefault<IndexedEndpoint>();
        foreach (var (index, isDefault) in new[] { (1, (bool?)false), (2, null), (3, null) })
        {
            endpoints.Add(index, new IndexedEndpoint(index, new Uri("urn:binding"), new Uri("https://sp.test/acs/" + index)) { IsDefault = isDefault });
        }

        Assert.Equal(2, endpoints.Default.Index);
    }

    /// <summary>A replay cache that answers after a short wait, as a remote one does.</summary>
    private sealed class SlowReplayCache : IReplayCache
    {
        private readonly ConcurrentDictionary<string, bool> ids = new();

        public async Task<bool> IsInCache(string messageId)
        {
            await Task.Delay(50);
            return this.ids.ContainsKey(messageId);
        }

        public Task AddMessageId(string messageId) => Task.FromResult(this.ids.TryAdd(messageId, true));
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
