using Cydetra.AspNetCore.Authentication.Saml2p;
using Microsoft.AspNetCore.Authentication;

// A service provider: a cookie for the local session, SAML 2.0 sign-in and logout against the
// identity provider whose metadata address is in appsettings.json, and schemes loaded at run time
// from schemes.json (a stored SAML scheme among them).
var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;

builder.Services.AddAuthentication(options =>
    {
        options.DefaultScheme = "cookie";
        options.DefaultChallengeScheme = "saml";
    })
    .AddCookie("cookie", options => options.Cookie.Name = "sp")
    .AddSaml2p("saml", options =>
    {
        options.Licensee = config["Licensee"];
        options.LicenseKey = config["LicenseKey"];
        options.ServiceProviderOptions = new SpOptions { EntityId = config["ServiceProvider:EntityId"] };
        options.IdentityProviderMetadataAddress = config["IdentityProvider:MetadataAddress"];
        options.IdentityProviderMetadataRequireHttps = config.GetValue<bool>("IdentityProvider:MetadataRequireHttps");
        options.SignedOutCallbackPath = "/saml/slo";
    });

builder.Services.AddDynamicProviders(options =>
    {
        options.Licensee = config["Licensee"];
        options.LicenseKey = config["LicenseKey"];
    })
    .AddJsonStore(options => options.Path = Path.Combine(builder.Environment.ContentRootPath, "schemes.json"))
    .AddSaml(options =>
    {
        // Stored SAML schemes do not carry the licence: the augmenter gives it to each of them.
        options.Licensee = config["Licensee"];
        options.LicenseKey = config["LicenseKey"];
        options.SignInScheme = "cookie";
    });

var app = builder.Build();
app.UseAuthentication();

app.MapGet("/", (HttpContext context) => context.User.Identity?.IsAuthenticated == true
    ? string.Join("\n", context.User.Claims.Select(claim => claim.Type + ": " + claim.Value))
    : "Not signed in: /login");
app.MapGet("/login", () => Results.Challenge(new AuthenticationProperties { RedirectUri = "/" }, ["saml"]));

// The local session ends without a redirect of its own, so the SAML scheme's LogoutRequest (a
// redirect or a POST form, as the IdP's metadata says) is what reaches the browser.
app.MapGet("/logout", async (HttpContext context) =>
{
    await context.SignOutAsync("cookie");
    await context.SignOutAsync("saml", new AuthenticationProperties { RedirectUri = "/" });
});

app.Run();
