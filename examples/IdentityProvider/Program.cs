using System.Net;
using System.Security.Claims;
using Cydetra.DuendeIdentityServer.AuditEventSink;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.EntityFramework;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using Cydetra.Saml.Models;
using CYDETRA.Audit;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using SamlServiceProvider = Cydetra.Saml.Models.ServiceProvider;

// A SAML identity provider: IdentityServer (the stand-in) with the SAML plug-in at /saml, one service
// provider (the ServiceProvider example) kept with the artifacts in a SQLite file, the audit sink as the
// event sink, and the host's own login, logout and error pages.
var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var sp = config.GetSection("ServiceProvider");
// Path.Combine returns config["Database"] unchanged when it is already an absolute path. Otherwise
// the path is taken relative to the content root.
var database = Path.Combine(builder.Environment.ContentRootPath, config["Database"]);

builder.Services.AddAuthentication("cookie").AddCookie("cookie");
builder.Services.AddIdentityServer()
    .AddInMemoryClients([new Client { ClientId = sp["EntityId"], ClientName = "Example service provider", ProtocolType = "saml2p", AllowedScopes = { "openid", "profile" } }])
    .AddInMemoryIdentityResources([new IdentityResource("openid", ["sub"]), new IdentityResource("profile", ["name", "email"])])
    .AddSamlPlugin(options => options.SamlEndpoint = "/saml")
    .AddSamlConfigurationStore(options => options.ConfigureDbContext = db => db.UseSqlite("Data Source=" + database))
    .AddSamlArtifactStore(options => options.ConfigureDbContext = db => db.UseSqlite("Data Source=" + database));
// The recorder is registered once and the interface is forwarded to it, so the sink writes to the
// same instance the home page reads. A separate interface registration would create a second,
// unread instance.
builder.Services.AddSingleton<InMemoryAuditRecorder>();
builder.Services.AddSingleton<IRecordAuditableActions>(s => s.GetRequiredService<InMemoryAuditRecorder>());
builder.Services.AddSingleton<IEventSink, AuditSink>();

var app = builder.Build();

// A fresh database at each start, with the service provider in it.
using (var scope = app.Services.CreateScope())
{
    // Deleting the file first makes EnsureCreated build the schema again. Otherwise it would do
    // nothing on an existing database.
    File.Delete(database);
    var providers = scope.ServiceProvider.GetRequiredService<SamlConfigurationDbContext>();
    providers.Database.EnsureCreated();
    // Both contexts share one SQLite file. EnsureCreated on the artifact context would find tables
    // already there and create none, so its tables are created directly.
    scope.ServiceProvider.GetRequiredService<SamlArtifactDbContext>().GetService<IRelationalDatabaseCreator>().CreateTables();
    providers.ServiceProviders.Add(new SamlServiceProvider
    {
        EntityId = sp["EntityId"],
        AssertionConsumerServices = [new Service(SamlConstants.BindingUris.HttpPost, sp["AssertionConsumerService"])],
        SingleLogoutServices = [new Service(SamlConstants.BindingUris.HttpRedirect, sp["SingleLogoutService"])],
        ClaimsMapping = new Dictionary<string, string>()
    }.ToEntity());
    providers.SaveChanges();
}

app.UseIdentityServer();
app.UseIdentityServerSamlPlugin();

app.MapGet("/", (HttpContext context, InMemoryAuditRecorder audit) =>
    (context.User.Identity?.IsAuthenticated == true ? "Signed in as " + context.User.FindFirst("name")?.Value : "Not signed in")
    + "\nSAML metadata: /saml/metadata\nAudit records:\n"
    + string.Join("\n", audit.Records.Select(r => $"{r.RecordedAt:u} {(r.Succeeded ? "success" : "failure")} {r.Action}")));

// The host's login page: any user name signs in, then the browser goes back to the return URL.
app.MapGet("/account/login", (string returnUrl) => Results.Content($"""
    <form method="post"><input type="hidden" name="returnUrl" value="{WebUtility.HtmlEncode(returnUrl)}">
    User name <input name="username" value="alice"> <button>Sign in</button></form>
    """, "text/html"));
app.MapPost("/account/login", async (HttpContext context, ReturnUrlParser returnUrls, IEventService events) =>
{
    var username = context.Request.Form["username"].ToString();
    var returnUrl = context.Request.Form["returnUrl"].ToString();
    // Any user name signs in without a password. The claims are the ones the identity resources
    // list (sub, name, email), and "name" is the name claim type.
    var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim("sub", username), new Claim("name", username), new Claim("email", username + "@example.test")], "pwd", "name", "role"));
    await context.SignInAsync("cookie", user);
    await events.RaiseAsync(new UserLoginSuccessEvent(username, username, username));
    // The return URL is followed only if the parser accepts it. Anything else goes to the home
    // page.
    return Results.Redirect(returnUrls.IsValidReturnUrl(returnUrl) ? returnUrl : "/");
});

// The host's logout and error pages, where the plug-in sends the browser.
app.MapGet("/account/logout", async (HttpContext context, IEventService events) =>
{
    var user = context.User.FindFirst("sub")?.Value;
    await context.SignOutAsync("cookie");
    // A request with no signed-in user is still signed out but raises no logout event.
    if (user != null)
    {
        await events.RaiseAsync(new UserLogoutSuccessEvent(user, user));
    }

    return "Signed out";
});
// An unknown errorId, or a stored message with no data, shows only "Error".
app.MapGet("/home/error", async (string errorId, IMessageStore<ErrorMessage> errors) =>
    (await errors.ReadAsync(errorId))?.Data is { } error ? $"Error: {error.Error}\n{error.ErrorDescription}" : "Error");

app.Run();
