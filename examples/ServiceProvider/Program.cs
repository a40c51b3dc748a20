using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Microsoft.AspNetCore.Authentication;

// A service provider: a cookie for the local session, SAML 2.0 sign-in and logout against the
// identity provider in appsettings.json, and schemes loaded at run time from schemes.json (a
// stored SAML scheme among them).
var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var idp = config.GetSection("IdentityProvider");

builder.Services.AddAuthentication(options =>
    {
        options.DefaultScheme = "cookie";
        options.DefaultChallengeScheme = "saml";
    })
    .AddCookie("cookie")
    .AddSaml2p("saml", options =>
    {
        options.Licensee = config["Licensee"];
        options.LicenseKey = config["LicenseKey"];
        options.ServiceProviderOptions = new SpOptions { EntityId = config["ServiceProvider:EntityId"] };
        options.IdentityProviderOptions = new IdpOptions
        {
            EntityId = idp["EntityId"],
            SingleSignOnEndpoint = new SamlEndpoint(idp["SingleSignOnEndpoint"], SamlBindingTypes.HttpRedirect),
            SingleLogoutEndpoint = new SamlEndpoint(idp["SingleLogoutEndpoint"], SamlBindingTypes.HttpRedirect),
            SigningCertificates = { X509CertificateLoader.LoadCertificate(Convert.FromBase64String(idp["SigningCertificate"])) }
        };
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
app.MapGet("/logout", () => Results.SignOut(new AuthenticationProperties { RedirectUri = "/" }, ["cookie", "saml"]));

app.Run();
