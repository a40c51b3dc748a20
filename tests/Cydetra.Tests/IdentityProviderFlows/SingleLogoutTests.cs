using System.Web;
using System.Xml.Linq;
using Cydetra.Saml.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cydetra.Tests.IdentityProviderFlows;

/// <summary>
/// SAML single logout at the IdP, from service provider requests to the session's other
/// participants.
/// </summary>
public class SingleLogoutTests
{
    private static readonly XNamespace Assertion = "urn:oasis:names:tc:SAML:2.0:assertion", Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
    private const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";

    [Fact]
    public async Task LogoutRequestFromAnSp_SignsTheUserOut_LogsTheSessionsOtherSpOut_AndAnswersWithALogoutResponse()
    {
        using var idp = new IdpHost();
        // Both providers sign on in one browser session, so logout from SpId has to reach Sp2Id.
        await idp.SignOnAsync(IdpHost.SpId);
        await idp.SignOnAsync(IdpHost.Sp2Id);
        var request = IdpHost.Message("LogoutRequest", IdpHost.SpId, IdpHost.IdpId + "/saml/slo", "<saml:NameID>alice</saml:NameID>");

        // The IdP signs the user out, then first sends its own LogoutRequest to Sp2 before
        // answering SpId.
        var toSp2 = (await idp.SendAsync("/saml/slo?" + IdpHost.RedirectQuery(request, "SAMLRequest", "sp-state"))).Headers.Location!;

        Assert.False(idp.SignedIn);
        Assert.Equal(IdpHost.Sp2Slo, toSp2.GetLeftPart(UriPartial.Path));
        var sp2Request = IdpHost.Inflate(HttpUtility.ParseQueryString(toSp2.Query)["SAMLRequest"]);
        Assert.Equal("alice", sp2Request.Element(Assertion + "NameID")?.Value);

        // Sp2's answer refers to the IdP's request ID, which lets the iterative logout go on to
        // the first provider.
        var sp2Response = IdpHost.Message("LogoutResponse", IdpHost.Sp2Id, IdpHost.IdpId + "/saml/slo",
            $"<samlp:Status><samlp:StatusCode Value=\"{Success}\"/></samlp:Status>", $"InResponseTo=\"{sp2Request.Attribute("ID")?.Value}\"");
        // Sp2 sends an empty RelayState. SpId's "sp-state" must still come back on the final
        // response.
        var toSp1 = (await idp.SendAsync("/saml/slo?" + IdpHost.RedirectQuery(sp2Response, "SAMLResponse", ""))).Headers.Location!;

        Assert.Equal(IdpHost.Slo, toSp1.GetLeftPart(UriPartial.Path));
        var query = HttpUtility.ParseQueryString(toSp1.Query);
        var answer = IdpHost.Inflate(query["SAMLResponse"]);
        // The final response answers SpId's original request, not the IdP's request to Sp2.
        Assert.Equal((string)XElement.Parse(request).Attribute("ID"), (string)answer.Attribute("InResponseTo"));
        Assert.Equal(Success, (string)answer.Element(Protocol + "Status")?.Element(Protocol + "StatusCode")?.Attribute("Value"));
        Assert.Equal("sp-state", query["RelayState"]);
    }

    [Fact]
    public async Task LogoutRequestNamingTheUserByEmail_SignsTheUserOut()
    {
        using var idp = new IdpHost();
        await idp.SignOnAsync(IdpHost.SpId);
        // The email-format NameID matches the signed-in user's email claim rather than "sub".
        var request = IdpHost.Message("LogoutRequest", IdpHost.SpId, IdpHost.IdpId + "/saml/slo",
            "<saml:NameID Format=\"urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress\">alice@example.test</saml:NameID>");

        var toSp = (await idp.SendAsync("/saml/slo?" + IdpHost.RedirectQuery(request, "SAMLRequest", "sp-state"))).Headers.Location!;

        Assert.False(idp.SignedIn);
        Assert.Equal(IdpHost.Slo, toSp.GetLeftPart(UriPartial.Path));
    }

    [Fact]
    public async Task IterativeSlo_KeepsOnlyTheSessionsSamlClients_SkippingOtherAndUnknownClients()
    {
        using var idp = new IdpHost();
        // Mixes SAML clients, a non-SAML client and an ID with no client. The SAML ones must be
        // kept in order.
        var data = new SamlIterativeSloData { ServiceProviderIds = [IdpHost.SpId, "oidc-client", "removed-client", IdpHost.Sp2Id] };

        await idp.Services.CreateScope().ServiceProvider.GetRequiredService<ISamlIterativeSloService>().RemoveNonSamlServiceProviders(data);

        Assert.Equal([IdpHost.SpId, IdpHost.Sp2Id], data.ServiceProviderIds);
    }
}
