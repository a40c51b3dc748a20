using System.IO.Compression;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Cydetra.DuendeIdentityServer.AuditEventSink;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Tests.Saml;
using CYDETRA.Audit;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using SamlServiceProvider = Cydetra.Saml.Models.ServiceProvider;

namespace Cydetra.Tests.IdentityProviderFlows;

/// <summary>
/// An IdentityServer host (the stand-in) on a TestServer with the real AddSamlPlugin(...) and
/// UseIdentityServerSamlPlugin(), the audit sink as its event sink, the host's login page (signs "alice"
/// in and returns to the return URL) and error page, and a browser's cookie jar.
/// </summary>
internal sealed class IdpHost : IDisposable
{
    /// <summary>
    /// IdpId is both the issuer and the client's base address. FollowAsync treats the idp.test host
    /// as inside the IdP.
    /// </summary>
    public const string IdpId = "https://idp.test", SpId = "https://sp.test/saml", Acs = "https://sp.test/acs", Slo = "https://sp.test/slo",
        Sp2Id = "https://sp2.test", Sp2Slo = "https://sp2.test/slo";

    /// <summary>
    /// Created once and shared by every host. It is each service provider's signing certificate and
    /// signs the artifact requests.
    /// </summary>
    public static readonly X509Certificate2 SpCert = TestCertificate.Create("sp");

    private readonly IHost host;
    private readonly CookieContainer cookies = new();
    private readonly HttpClient client;

    /// <param name="serviceProviders">The service provider store; by default SpId and Sp2Id in memory.</param>
    public IdpHost(Action<IIdentityServerBuilder> serviceProviders = null, Action<IServiceCollection> services = null)
    {
        this.host = new HostBuilder().ConfigureWebHost(web => web.UseTestServer()
            .ConfigureServices(s =>
            {
                s.AddAuthentication("cookie").AddCookie("cookie");
                // LoginUrl points at the page answered in Run below.
                var builder = s.AddIdentityServer(o => o.UserInteraction.LoginUrl = "/account/login")
                    .AddInMemoryClients([Client(SpId), Client(Sp2Id), new Client { ClientId = "oidc-client", AllowedScopes = { "openid" } }])
                    .AddInMemoryIdentityResources([new IdentityResource("openid", ["sub"]), new IdentityResource("profile", ["name", "email"])])
                    .AddSamlPlugin(o => o.SamlEndpoint = "/saml");
                (serviceProviders ?? (b => b.AddInMemoryServiceProviders(
                    [ServiceProvider(SpId, Acs, Slo), ServiceProvider(Sp2Id, "https://sp2.test/acs", Sp2Slo)])))(builder);
                s.AddSingleton<InMemoryAuditRecorder>();
                // The interface resolves to the same singleton, so Audit reads what the sink
                // records.
                s.AddSingleton<IRecordAuditableActions>(r => r.GetRequiredService<InMemoryAuditRecorder>());
                s.AddSingleton<IEventSink, AuditSink>();
                // Runs last, so a test can replace any registration above.
                services?.Invoke(s);
            })
            .Configure(app => app.UseIdentityServer().UseIdentityServerSamlPlugin().Run(async context =>
            {
                if (context.Request.Path == "/account/login")
                {
                    string returnUrl = context.Request.Query["returnUrl"];
                    // Only return URLs that IdentityServer's parser accepts are followed. Any
                    // other gets 400 and no sign-in.
                    if (!context.RequestServices.GetRequiredService<ReturnUrlParser>().IsValidReturnUrl(returnUrl))
                    {
                        context.Response.StatusCode = 400;
                        return;
                    }

                    // "sub" is the NameID, and "email" matches the logout test that names the user
                    // by email. A non-null authentication type makes the identity authenticated.
                    await context.SignInAsync("cookie", new ClaimsPrincipal(new ClaimsIdentity(
                        [new Claim("sub", "alice"), new Claim("name", "Alice"), new Claim("email", "alice@example.test"), new Claim("role", "admin")], "pwd")));
                    context.Response.Redirect(returnUrl);
                }
                else if (context.Request.Path == "/home/error")
                {
                    var error = await context.RequestServices.GetRequiredService<IMessageStore<ErrorMessage>>().ReadAsync(context.Request.Query["errorId"]);
                    await context.Response.WriteAsync(error.Data.Error + ": " + error.Data.ErrorDescription);
                }
            }))).Start();
        // Relative URLs go to IdpId, and the jar stores cookies under that host.
        this.client = new HttpClient(new CookieJar(this.cookies, this.Server.CreateHandler())) { BaseAddress = new Uri(IdpId) };
    }

    public TestServer Server => this.host.GetTestServer();

    public IServiceProvider Services => this.host.Services;

    public InMemoryAuditRecorder Audit => this.host.Services.GetRequiredService<InMemoryAuditRecorder>();

    /// <summary>
    /// ASP.NET Core names the cookie ".AspNetCore." plus the scheme name, here "cookie".
    /// </summary>
    public bool SignedIn => this.cookies.GetCookies(new Uri(IdpId)).Any(c => c.Name == ".AspNetCore.cookie");

    public void Dispose() => this.host.Dispose();

    /// <summary>
    /// Each SAML service provider also needs a saml2p client. Its scopes are the identity resources
    /// registered above.
    /// </summary>
    public static Client Client(string id) => new() { ClientId = id, ProtocolType = "saml2p", AllowedScopes = { "openid", "profile" } };

    /// <summary>
    /// Single logout always uses the redirect binding, and only the ACS binding varies.
    /// </summary>
    public static SamlServiceProvider ServiceProvider(string id, string acs, string slo, string acsBinding = SamlConstants.BindingUris.HttpPost) => new()
    {
        EntityId = id,
        SigningCertificates = [SpCert],
        AssertionConsumerServices = [new Service(acsBinding, acs)],
        SingleLogoutServices = [new Service(SamlConstants.BindingUris.HttpRedirect, slo)],
        ClaimsMapping = new Dictionary<string, string>()
    };

    /// <summary>The certificate of the key IdentityServer signs with.</summary>
    public X509Certificate2 SigningCertificate
        => ((X509SecurityKey)this.Services.GetRequiredService<IKeyMaterialService>().GetSigningCredentialsAsync().Result.Key).Certificate;

    /// <summary>Sends like a browser that follows no redirect and keeps its cookies.</summary>
    public Task<HttpResponseMessage> SendAsync(string url, Dictionary<string, string> form = null, HttpContent content = null)
        => this.client.SendAsync(new HttpRequestMessage(form == null && content == null ? HttpMethod.Get : HttpMethod.Post, url)
        {
            Content = content ?? (form == null ? null : new FormUrlEncodedContent(form))
        });

    /// <summary>Follows the redirects of a response within the IdP (to the login page and back).</summary>
    public async Task<HttpResponseMessage> FollowAsync(HttpResponseMessage response)
    {
        // Stops when there is no Location or it leaves idp.test, such as the SP's ACS. That final
        // response is returned with its redirect intact.
        while (response.Headers.Location is { } location && (!location.IsAbsoluteUri || location.Host == "idp.test"))
        {
            response = await this.SendAsync(location.OriginalString);
        }

        return response;
    }

    /// <summary>Single sign-on for the service provider by the redirect binding, through the login page.</summary>
    public async Task<HttpResponseMessage> SignOnAsync(string spId = SpId, string relayState = "state")
        => await this.FollowAsync(await this.SendAsync("/saml/sso?" + RedirectQuery(AuthnRequest(spId), "SAMLRequest", relayState)));

    /// <summary>
    /// An unsigned AuthnRequest with no body.
    /// </summary>
    public static string AuthnRequest(string issuer, string destination = IdpId + "/saml/sso")
        => Message("AuthnRequest", issuer, destination, "");

    /// <summary>
    /// The ID starts with "_" because an XML ID may not begin with a digit, and a GUID may. The
    /// body and attributes are inserted unescaped.
    /// </summary>
    public static string Message(string type, string issuer, string destination, string body, string attributes = "") => $"""
        <samlp:{type} xmlns:samlp="urn:oasis:names:tc:SAML:2.0:protocol" xmlns:saml="urn:oasis:names:tc:SAML:2.0:assertion" ID="_{Guid.NewGuid():N}" Version="2.0" {attributes}
          IssueInstant="{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}" Destination="{destination}"><saml:Issuer>{issuer}</saml:Issuer>{body}</samlp:{type}>
        """;

    /// <summary>An unsigned message in the HTTP-Redirect binding.</summary>
    public static string RedirectQuery(string xml, string parameter, string relayState)
    {
        using var buffer = new MemoryStream();
        // Raw deflate with no zlib header, as the redirect binding expects. Disposing the deflater
        // before ToArray writes its final block, and leaveOpen keeps the buffer usable.
        using (var deflate = new DeflateStream(buffer, CompressionLevel.Optimal, true)) deflate.Write(Encoding.UTF8.GetBytes(xml));
        // Base64 is percent-escaped because "+", "/" and "=" are not safe in a query. RelayState
        // is not escaped, so callers pass only URL-safe values.
        return $"{parameter}={Uri.EscapeDataString(Convert.ToBase64String(buffer.ToArray()))}&RelayState={relayState}";
    }

    public static XElement Inflate(string base64)
    {
        // The reverse of RedirectQuery. It takes a value that is already URL-decoded, as
        // ParseQueryString gives.
        using var inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
        return XElement.Load(inflate);
    }

    /// <summary>The action and the SAML message of an auto-post page.</summary>
    public static async Task<(string Action, string Xml, string RelayState)> ReadPostAsync(HttpResponseMessage response)
    {
        var html = await response.Content.ReadAsStringAsync();
        // Expects single-quoted name and value attributes in the auto-post page, HTML-decoded
        // here.
        string Field(string name) => WebUtility.HtmlDecode(Regex.Match(html, $"name='{name}' value='([^']*)'").Groups[1].Value);
        return (Regex.Match(html, "action='([^']+)'").Groups[1].Value, Encoding.UTF8.GetString(Convert.FromBase64String(Field("SAMLResponse"))), Field("RelayState"));
    }

    /// <summary>
    /// TestServer's handler keeps no cookies, so this handler sends and stores them like a browser.
    /// </summary>
    private sealed class CookieJar(CookieContainer cookies, HttpMessageHandler server) : DelegatingHandler(server)
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.TryAddWithoutValidation("Cookie", cookies.GetCookieHeader(request.RequestUri!));
            var response = await base.SendAsync(request, cancellationToken);
            foreach (var cookie in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : [])
            {
                // Cookies are stored against the request URI, which sets their default domain and
                // path.
                cookies.SetCookies(request.RequestUri!, cookie);
            }

            return response;
        }
    }
}
