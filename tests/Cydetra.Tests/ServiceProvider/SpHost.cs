using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Tests.Saml;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Cydetra.Tests.Saml2pServiceProvider;

/// <summary>
/// An app with the real AddAuthentication().AddCookie().AddSaml2p(...) on a TestServer, a browser's
/// cookie jar, and a test IdP that builds its messages with the project's own models and signing service.
/// </summary>
internal sealed class SpHost : IDisposable
{
    public const string SpId = "https://sp.test/saml", IdpId = "https://idp.test", Sso = "https://idp.test/sso",
        Slo = "https://idp.test/slo", IdpArs = "https://idp.test/ars", Acs = "https://localhost/saml/acs", SloPath = "https://localhost/saml/slo";

    public static readonly X509Certificate2 IdpCert = TestCertificate.Create("idp"), SpCert = TestCertificate.Create("sp"), OtherCert = TestCertificate.Create("other");

    private readonly IHost host;
    private readonly Dictionary<string, string> cookies = new();

    /// <summary>What the IdP's artifact resolution service answers; it gets the SOAP ArtifactResolve.</summary>
    public Func<string, Task<string>> ArtifactResolutionService { get; set; }

    public SpHost(SamlBindingTypes binding = SamlBindingTypes.HttpRedirect, Action<Saml2pAuthenticationOptions> configure = null, bool licensed = true)
    {
        this.host = new HostBuilder().ConfigureWebHost(web => web.UseTestServer()
            .ConfigureServices(services => services.AddAuthentication(o => o.DefaultScheme = "cookie").AddCookie("cookie")
                .AddSaml2p("saml", o =>
                {
                    o.ServiceProviderOptions = new SpOptions { EntityId = SpId, SigningCertificate = SpCert, EncryptionCertificate = SpCert, SignAuthenticationRequests = true };
                    o.IdentityProviderOptions = new IdpOptions
                    {
                        EntityId = IdpId, SingleSignOnEndpoint = new SamlEndpoint(Sso, binding),
                        SingleLogoutEndpoint = new SamlEndpoint(Slo, SamlBindingTypes.HttpRedirect),
                        ArtifactResolutionEndpoint = new SamlEndpoint(IdpArs, SamlBindingTypes.Soap),
                        SigningCertificates = { IdpCert }
                    };
                    o.SignedOutCallbackPath = "/saml/slo";
                    o.ArtifactResolutionService = "/saml/ars";
                    o.BackchannelHttpHandler = new IdpBackchannel(this);
                    configure?.Invoke(o);
                }))
            .Configure(app => app.UseAuthentication().Run(async context =>
            {
                if (context.Request.Path == "/login")
                    await context.ChallengeAsync("saml", new AuthenticationProperties { RedirectUri = "/me" });
                else if (context.Request.Path == "/logout")
                    await context.SignOutAsync("saml", new AuthenticationProperties { RedirectUri = "/bye" });
                else
                    await context.Response.WriteAsync(string.Join(";", context.User.Claims.Select(c => c.Type + "=" + c.Value)));
            }))).Start();
        this.Server.BaseAddress = new Uri("https://localhost/");

        if (licensed)
        {
            // Behind the licence check: the handler's own cached verdict, in this test's container.
            this.host.Services.GetRequiredService<IMemoryCache>().Set("b49fe2ac4a5042e8a5acba854226992e", true);
        }
    }

    public TestServer Server => this.host.GetTestServer();

    /// <summary>A service from a scope of the app's own container.</summary>
    public T Get<T>() => this.host.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    public bool HasCookie(string name) => this.cookies.ContainsKey(name);

    public void Dispose() => this.host.Dispose();

    /// <summary>Sends like a browser that follows no redirect: its cookies go along, and Set-Cookie is kept.</summary>
    public async Task<HttpResponseMessage> SendAsync(string url, Dictionary<string, string> form = null, HttpContent content = null)
    {
        var request = new HttpRequestMessage(form == null && content == null ? HttpMethod.Get : HttpMethod.Post, url)
        {
            Content = content ?? (form == null ? null : new FormUrlEncodedContent(form))
        };
        if (this.cookies.Count > 0)
        {
            request.Headers.Add("Cookie", string.Join("; ", this.cookies.Select(c => c.Key + "=" + c.Value)));
        }

        var response = await this.Server.CreateClient().SendAsync(request);
        foreach (var header in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : [])
        {
            var pair = header.Split(';')[0].Split('=', 2);
            if (header.Contains("expires=Thu, 01 Jan 1970", StringComparison.OrdinalIgnoreCase)) this.cookies.Remove(pair[0]);
            else this.cookies[pair[0]] = pair[1];
        }

        return response;
    }

    /// <summary>Starts sign-in with the redirect binding; returns the AuthnRequest and its RelayState.</summary>
    public async Task<(XElement Request, string RelayState)> ChallengeAsync()
    {
        var query = HttpUtility.ParseQueryString((await this.SendAsync("/login")).Headers.Location!.Query);
        return (Inflate(query["SAMLRequest"]), query["RelayState"]);
    }

    /// <summary>Signs "alice" in through the ACS with a signed Response to a challenge.</summary>
    public async Task SignInAsync()
    {
        var (request, relayState) = await this.ChallengeAsync();
        await this.SendAsync("/saml/acs", Form(await Response((string)request.Attribute("ID")), relayState));
    }

    public static Dictionary<string, string> Form(XmlElement message, string relayState, string name = "SAMLResponse")
        => new() { [name] = Convert.ToBase64String(Encoding.UTF8.GetBytes(message.OuterXml)), ["RelayState"] = relayState };

    public static XElement Inflate(string base64)
    {
        using var inflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
        return XElement.Load(inflate);
    }

    /// <summary>The IdP's signed Response with an assertion about "alice" (signed, and encrypted for the SP when asked); unsolicited when inResponseTo is null.</summary>
    public static async Task<XmlElement> Response(string inResponseTo, string destination = Acs, string issuer = IdpId,
        X509Certificate2 signer = null, DateTime? issued = null, bool encrypt = false, string sessionIndex = "s1")
    {
        var now = issued ?? DateTime.UtcNow;
        var requestId = inResponseTo == null ? null : new Saml2Id(inResponseTo);
        var assertion = new Saml2Assertion(new Saml2NameIdentifier(issuer))
        {
            Subject = new Saml2Subject(new Saml2NameIdentifier("alice"))
            {
                SubjectConfirmations = { new Saml2SubjectConfirmation(Saml2Constants.ConfirmationMethods.Bearer,
                    new Saml2SubjectConfirmationData { InResponseTo = requestId, NotOnOrAfter = now.AddMinutes(5), Recipient = new Uri(destination) }) }
            },
            Conditions = new Saml2Conditions { NotBefore = now.AddMinutes(-1), NotOnOrAfter = now.AddMinutes(5), AudienceRestrictions = { new Saml2AudienceRestriction(SpId) } },
            Statements =
            {
                new Saml2AttributeStatement(new Saml2Attribute("email", "alice@example.test")),
                new Saml2AuthenticationStatement(new Saml2AuthenticationContext(new Uri("urn:oasis:names:tc:SAML:2.0:ac:classes:Password")), now) { SessionIndex = sessionIndex }
            }
        };
        var xml = new SamlResponse
        {
            Type = "Response", Issuer = new EntityId(issuer), Destination = new Uri(destination), InResponseTo = requestId,
            IssueInstant = now.ToSamlDateTimeString(), Status = new SamlResponseStatus("urn:oasis:names:tc:SAML:2.0:status:Success"), Assertion = assertion
        }.ToXml();

        var assertionXml = xml["Assertion", Saml2Constants.Namespace]!;
        await Sign(assertionXml, signer);
        if (encrypt)
        {
            xml.EncryptAssertion(assertionXml, Encrypt(assertionXml, SpCert));
        }

        return await Sign(xml, signer);
    }

    public static async Task<XmlElement> Sign(XmlElement message, X509Certificate2 signer = null)
    {
        message.SignMessage(await new SamlSigningService().CreateXmlSignature(message, signer ?? IdpCert, new SigningOptions()));
        return message;
    }

    /// <summary>An IdP's message in the HTTP-Redirect binding (deflated and signed) through the project's binding service.</summary>
    public Task<string> RedirectQuery(SamlMessage message, string parameter, string relayState) => this.RedirectQuery(message.ToXml(), parameter, relayState);

    public Task<string> RedirectQuery(XmlElement message, string parameter, string relayState)
        => this.Get<ISamlBindingService>().CreateRedirectBindingQueryString(new RedirectBindingRequest
        {
            Message = message, MessageParameter = parameter, RelayState = relayState, SignatureAlgorithm = SignedXml.XmlDsigRSASHA256Url,
            SigningCertificate = IdpCert, SigningOptions = new SigningOptions()
        });

    private static XmlElement Encrypt(XmlElement element, X509Certificate2 recipient)
    {
        using var aes = Aes.Create();
        var data = new EncryptedData
        {
            Type = EncryptedXml.XmlEncElementUrl, EncryptionMethod = new System.Security.Cryptography.Xml.EncryptionMethod(EncryptedXml.XmlEncAES256Url),
            CipherData = new CipherData(new EncryptedXml().EncryptData(element, aes, false))
        };
        data.KeyInfo.AddClause(new KeyInfoEncryptedKey(new EncryptedKey
        {
            EncryptionMethod = new System.Security.Cryptography.Xml.EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl),
            CipherData = new CipherData(EncryptedXml.EncryptKey(aes.Key, recipient.GetRSAPublicKey()!, true))
        }));
        return data.GetXml();
    }

    /// <summary>The SP's back channel: the IdP's artifact resolution service over SOAP.</summary>
    private sealed class IdpBackchannel(SpHost owner) : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => new(HttpStatusCode.OK)
            {
                Content = new StringContent(await owner.ArtifactResolutionService(await request.Content!.ReadAsStringAsync(cancellationToken)), Encoding.UTF8, "text/xml")
            };
    }
}
