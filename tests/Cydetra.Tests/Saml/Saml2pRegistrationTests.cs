using Cydetra.AspNetCore.Authentication.Saml2p;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Cydetra.Tests.Saml;

public class Saml2pRegistrationTests
{
    [Fact]
    public async Task AddSaml2p_BuildsAContainerThatValidatesOnBuild_AndCreatesTheHandler()
    {
        using var idpCert = TestCertificate.Create("idp.test");
        var services = new ServiceCollection().AddLogging();
        services.AddAuthentication().AddCookie().AddSaml2p(o =>
        {
            o.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
            o.ServiceProviderOptions = new SpOptions { EntityId = "https://sp.test" };
            o.IdentityProviderOptions = new IdpOptions
            {
                EntityId = "https://idp.test",
                SingleSignOnEndpoint = new SamlEndpoint("https://idp.test/sso", SamlBindingTypes.HttpRedirect),
                SigningCertificates = { idpCert }
            };
        });

        using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });
        using var scope = provider.CreateScope();
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };

        // Creating the handler initializes it with its post-configured, validated options; the
        // licence check only runs when it handles a request.
        var handler = await scope.ServiceProvider.GetRequiredService<IAuthenticationHandlerProvider>().GetHandlerAsync(context, "Saml2p");

        Assert.IsType<Saml2pAuthenticationHandler>(handler);
        Assert.NotNull(provider.GetRequiredService<IOptionsMonitor<Saml2pAuthenticationOptions>>().Get("Saml2p").Backchannel);
    }
}
