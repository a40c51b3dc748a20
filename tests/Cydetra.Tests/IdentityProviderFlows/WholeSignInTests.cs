using System.Security.Claims;
using System.Text;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Tests.Saml2pServiceProvider;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cydetra.Tests.IdentityProviderFlows;

public class WholeSignInTests
{
    [Fact]
    public async Task TheSpChallenges_TheIdpSignsTheUserInAndAnswers_AndTheSpSignsTheUserIn()
    {
        var serviceProvider = IdpHost.ServiceProvider(SpHost.SpId, SpHost.Acs, SpHost.SloPath);
        serviceProvider.SigningCertificates = [SpHost.SpCert];
        using var idp = new IdpHost(builder => builder.AddInMemoryServiceProviders([serviceProvider]));
        using var sp = new SpHost(configure: o => o.IdentityProviderOptions = new IdpOptions
        {
            EntityId = IdpHost.IdpId,
            SingleSignOnEndpoint = new SamlEndpoint(IdpHost.IdpId + "/saml/sso", SamlBindingTypes.HttpRedirect),
            SigningCertificates = { idp.SigningCertificate }
        });

        var challenge = (await sp.SendAsync("/login")).Headers.Location!;
        var (action, response, relayState) = await IdpHost.ReadPostAsync(await idp.FollowAsync(await idp.SendAsync(challenge.PathAndQuery)));
        var signedIn = await sp.SendAsync(action, new() { ["SAMLResponse"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(response)), ["RelayState"] = relayState });

        Assert.Equal("/me", signedIn.Headers.Location?.OriginalString);
        var claims = await (await sp.SendAsync("/me")).Content.ReadAsStringAsync();
        Assert.Contains(ClaimTypes.NameIdentifier + "=alice", claims);
        Assert.Contains("email=alice@example.test", claims);
    }
}
