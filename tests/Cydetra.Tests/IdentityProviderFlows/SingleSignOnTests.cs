using System.Text;
using System.Xml.Linq;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;
using Duende.IdentityServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cydetra.Tests.IdentityProviderFlows;

public class SingleSignOnTests
{
    private static readonly XNamespace Assertion = "urn:oasis:names:tc:SAML:2.0:assertion", Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AuthnRequestFromAKnownSp_GoesThroughTheLoginPage_AndEndsWithASignedResponseAtTheAcs(bool post)
    {
        using var idp = new IdpHost();
        var request = IdpHost.AuthnRequest(IdpHost.SpId);
        var started = post
            ? await idp.SendAsync("/saml/sso", new() { ["SAMLRequest"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(request)), ["RelayState"] = "state" })
            : await idp.SendAsync("/saml/sso?" + IdpHost.RedirectQuery(request, "SAMLRequest", "state"));

        var login = started.Headers.Location!.OriginalString;
        Assert.StartsWith("/account/login?returnUrl=", login);
        var returnUrl = Uri.UnescapeDataString(login[(login.IndexOf('=') + 1)..]);
        var parsed = await idp.Services.CreateScope().ServiceProvider.GetRequiredService<ReturnUrlParser>().ParseAsync(returnUrl);
        Assert.Equal((IdpHost.SpId, IdpHost.Acs), (parsed.Client.ClientId, parsed.RedirectUri));

        var (action, xml, relayState) = await IdpHost.ReadPostAsync(await idp.FollowAsync(started));

        Assert.Equal((IdpHost.Acs, "state"), (action, relayState));
        var response = XElement.Parse(xml);
        Assert.Equal((string)XElement.Parse(request).Attribute("ID"), (string)response.Attribute("InResponseTo"));
        var assertion = response.Element(Assertion + "Assertion")!;
        Assert.Equal("alice", assertion.Descendants(Assertion + "NameID").Single().Value);
        var attributes = assertion.Descendants(Assertion + "Attribute").Select(a => (string)a.Attribute("Name")).ToList();
        Assert.Contains("email", attributes);
        Assert.DoesNotContain("role", attributes);
        var signed = xml.CreateFromString().DocumentElement!["Assertion", Assertion.NamespaceName]!;
        Assert.True((await idp.Services.CreateScope().ServiceProvider.GetRequiredService<ISamlSignatureValidationService>()
            .ValidateXmlSignature(signed, [idp.SigningCertificate])).IsValid);
        Assert.Contains(idp.Audit.Records, r => r.Succeeded && r.Action == "SAML Token Issued Success");
    }

    [Theory]
    [InlineData("https://unknown.test", IdpHost.IdpId + "/saml/sso", "Unknown Service Provider")]
    [InlineData(IdpHost.SpId, "https://elsewhere.test/sso", "Invalid SAML Request: Message has invalid Destination")]
    public async Task UnknownSpOrInvalidRequest_EndsOnTheErrorPage(string issuer, string destination, string error)
    {
        using var idp = new IdpHost();

        var response = await idp.FollowAsync(await idp.SendAsync("/saml/sso?" + IdpHost.RedirectQuery(IdpHost.AuthnRequest(issuer, destination), "SAMLRequest", "state")));

        Assert.StartsWith(error, await response.Content.ReadAsStringAsync());
        Assert.False(idp.SignedIn);
        Assert.Contains(idp.Audit.Records, r => !r.Succeeded);
    }
}
