using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Saml.Serializers;
using Cydetra.DynamicAuthenticationProviders.Stores;
using Cydetra.Tests.Saml;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Xunit;

namespace Cydetra.Tests.DynamicProviders;

/// <summary>
/// Checks that a SAML scheme stored as JSON loads with its settings and the licence set in code,
/// and that the SAML converters round-trip the options.
/// </summary>
public class DynamicSamlProvidersTests
{
    [Fact]
    public async Task JsonStore_GivesStoredSamlSchemeWithItsSettings_AndTheAugmentersLicence()
    {
        using var idpCert = TestCertificate.Create("idp");
        var path = Path.GetTempFileName();
        // The handler type is given by its assembly-qualified name, and the certificate as base64
        // of its DER export. The assertions below pin BindingType 1 to HttpPost and compare
        // certificates by thumbprint.
        File.WriteAllText(path, $$"""
            [ { "Name": "saml-idp", "DisplayName": "SAML IdP",
                "HandlerType": "{{typeof(Saml2pAuthenticationHandler).AssemblyQualifiedName}}",
                "Options": {
                  "CallbackPath": "/saml/dyn-acs", "SignedOutCallbackPath": "/saml/dyn-slo", "SignInScheme": "cookie",
                  "ServiceProviderOptions": { "EntityId": "https://sp.test", "MetadataPath": "/saml/dyn" },
                  "IdentityProviderOptions": {
                    "EntityId": "https://idp.test",
                    "SingleSignOnEndpoint": { "Endpoint": "https://idp.test/sso", "BindingType": 1 },
                    "SingleLogoutEndpoint": { "Endpoint": "https://idp.test/slo", "BindingType": 0 },
                    "SigningCertificates": [ "{{Convert.ToBase64String(idpCert.Export(X509ContentType.Cert))}}" ] } } } ]
            """);
        var services = new ServiceCollection().AddLogging();
        services.AddAuthentication();
        // The licence is set once on AddSaml, and the stored record carries none. The last
        // assertion checks that it still reaches the scheme's options.
        services.AddDynamicProviders().AddJsonStore(o => o.Path = path).AddSaml(o => { o.Licensee = "Licensee"; o.LicenseKey = "key"; });
        using var sp = services.BuildServiceProvider();

        // Behind the licence check: the provider's own loading of the stored schemes.
        var stored = (await sp.GetRequiredService<IAuthenticationSchemeStore>().GetAllSchemes()).ToList();
        var provider = (DynamicAuthenticationSchemeProvider)sp.GetRequiredService<IAuthenticationSchemeProvider>();
        // One stored record must give exactly one loaded scheme. A record that does not load
        // leaves the list empty and fails here.
        Assert.Single(await provider.TryLoadSchemes(stored.Cast<AuthenticationScheme>().ToList(), stored));

        // Options are named by the record's Name, so "saml-idp" must match the JSON.
        var options = sp.GetRequiredService<IOptionsMonitor<Saml2pAuthenticationOptions>>().Get("saml-idp");
        Assert.Equal("https://sp.test", options.ServiceProviderOptions.EntityId);
        Assert.Equal("/saml/dyn", options.ServiceProviderOptions.MetadataPath);
        Assert.Equal("/saml/dyn-acs", options.CallbackPath);
        Assert.Equal("https://idp.test", options.IdentityProviderOptions.EntityId);
        Assert.Equal(new Uri("https://idp.test/sso"), options.IdentityProviderOptions.SingleSignOnEndpoint.Endpoint);
        Assert.Equal(SamlBindingTypes.HttpPost, options.IdentityProviderOptions.SingleSignOnEndpoint.BindingType);
        Assert.Equal(idpCert.Thumbprint, options.IdentityProviderOptions.SigningCertificates.Single().Thumbprint);
        Assert.Equal(("Licensee", "key"), (options.Licensee, options.LicenseKey));
        File.Delete(path);
    }

    [Fact]
    public void Converters_WriteAndReadBackTheSameSamlOptions()
    {
        // Starts from the scheme options' own serializer settings, so the round trip uses what the
        // store uses plus the two SAML converters.
        var settings = new DynamicAuthenticationSchemeOptions().SerializerSettings;
        settings.Converters.Add(new SamlEndpointConverter());
        settings.Converters.Add(new Saml2pAuthenticationOptionsConverter());
        using var idpCert = TestCertificate.Create("idp");
        var options = new Saml2pAuthenticationOptions
        {
            CallbackPath = "/acs",
            ServiceProviderOptions = new SpOptions { EntityId = "https://sp.test", SignAuthenticationRequests = true },
            IdentityProviderOptions = new IdpOptions
            {
                EntityId = "https://idp.test",
                SingleSignOnEndpoint = new SamlEndpoint("https://idp.test/sso", SamlBindingTypes.HttpRedirect),
                ArtifactResolutionEndpoint = new SamlEndpoint("https://idp.test/ars", SamlBindingTypes.Soap),
                SigningCertificates = new List<X509Certificate2> { idpCert },
            },
            AllowIdpInitiatedSso = true,
            TimeComparisonTolerance = 42,
        };

        // The same settings are used in both directions. Values such as the true flags, 42 and the
        // Soap binding are off their defaults, so a converter that drops a property fails an
        // assertion.
        var back = JsonConvert.DeserializeObject<Saml2pAuthenticationOptions>(JsonConvert.SerializeObject(options, settings), settings);

        Assert.Equal(options.CallbackPath, back.CallbackPath);
        Assert.Equal(options.ServiceProviderOptions.EntityId, back.ServiceProviderOptions.EntityId);
        Assert.True(back.ServiceProviderOptions.SignAuthenticationRequests);
        Assert.Equal(options.IdentityProviderOptions.EntityId, back.IdentityProviderOptions.EntityId);
        Assert.Equal(options.IdentityProviderOptions.SingleSignOnEndpoint.Endpoint, back.IdentityProviderOptions.SingleSignOnEndpoint.Endpoint);
        Assert.Equal(SamlBindingTypes.Soap, back.IdentityProviderOptions.ArtifactResolutionEndpoint.BindingType);
        Assert.Equal(idpCert.Thumbprint, back.IdentityProviderOptions.SigningCertificates.Single().Thumbprint);
        Assert.True(back.AllowIdpInitiatedSso);
        Assert.Equal(42, back.TimeComparisonTolerance);
    }
}
