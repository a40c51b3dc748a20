using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.License;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Microsoft.IdentityModel.Tokens.Saml2;
using Xunit;

namespace Cydetra.Tests.Saml2pServiceProvider;

public class ServiceProviderTests
{
    private static readonly XNamespace Protocol = "urn:oasis:names:tc:SAML:2.0:protocol", Md = "urn:oasis:names:tc:SAML:2.0:metadata";
    private const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";

    [Theory]
    [InlineData(SamlBindingTypes.HttpRedirect)]
    [InlineData(SamlBindingTypes.HttpPost)]
    [InlineData(SamlBindingTypes.HttpArtifact)]
    public async Task Challenge_SendsAnAuthnRequestToTheSsoEndpointInItsBinding_AndWritesTheCorrelationCookie(SamlBindingTypes binding)
    {
        using var sp = new SpHost(binding);
        var response = await sp.SendAsync("/login");
        XElement request;
        if (binding == SamlBindingTypes.HttpPost)
        {
            var html = await response.Content.ReadAsStringAsync();
            Assert.Contains($"action='{SpHost.Sso}'", html);
            var value = Regex.Match(html, "name='SAMLRequest' value='([^']+)'").Groups[1].Value;
            request = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(value)));
            Assert.NotNull(request.Element(XNamespace.Get("http://www.w3.org/2000/09/xmldsig#") + "Signature"));
        }
        else
        {
            var location = response.Headers.Location!;
            var query = HttpUtility.ParseQueryString(location.Query);
            Assert.Equal(SpHost.Sso, location.GetLeftPart(UriPartial.Path));
            if (binding == SamlBindingTypes.HttpRedirect)
            {
                request = SpHost.Inflate(query["SAMLRequest"]);
                var signed = location.Query[1..location.Query.IndexOf("&Signature=", StringComparison.Ordinal)];
                var check = await sp.Get<ISamlSignatureValidationService>().ValidateRedirectBindingSignature(signed, query["Signature"], query["SigAlg"], [SpHost.SpCert]);
                Assert.True(check.IsValid);
            }
            else
            {
                var stored = await sp.Get<ISamlArtifactStore>().Get(query["SAMLart"]);
                Assert.Equal(SpHost.IdpId, stored!.EntityId);
                request = XElement.Parse(stored.Message);
            }
        }

        Assert.Equal("AuthnRequest", request.Name.LocalName);
        Assert.Equal(SpHost.Sso, (string)request.Attribute("Destination"));
        Assert.Equal(SpHost.Acs, (string)request.Attribute("AssertionConsumerServiceURL"));
        Assert.True(sp.HasCookie("Saml2pCorrelation"));
    }

    [Fact]
    public void Messages_WriteTheirElementsInTheProtocolSchemasOrder()
    {
        var request = new SamlRequest
        {
            Type = "AuthnRequest", Issuer = new EntityId(SpHost.SpId), Subject = new Saml2Subject(new Saml2NameIdentifier("alice")),
            NameIdPolicy = new NameIdPolicy { Format = "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress" }
        }.ToXml();
        var response = new SamlResponse
        {
            Type = "Response", Status = new SamlResponseStatus("urn:oasis:names:tc:SAML:2.0:status:Requester") { Message = "denied", Detail = "no such user" }
        }.ToXml();

        Assert.Equal(["Issuer", "Subject", "NameIDPolicy"], XElement.Parse(request.OuterXml).Elements().Select(e => e.Name.LocalName));
        Assert.Equal(["StatusCode", "StatusMessage", "StatusDetail"], XElement.Parse(response.OuterXml).Element(Protocol + "Status")!.Elements().Select(e => e.Name.LocalName));
    }

    [Theory]
    [InlineData(false, "s1")]
    [InlineData(true, "s1")]
    [InlineData(false, null)]
    public async Task Acs_SignedResponseToTheRequest_SignsTheUserInWithNameIdAndAttributes(bool encrypted, string sessionIndex)
    {
        using var sp = new SpHost(configure: o => o.IdPSessionIndexClaimType = "sid");
        var (request, relayState) = await sp.ChallengeAsync();

        var response = await sp.SendAsync("/saml/acs", SpHost.Form(await SpHost.Response((string)request.Attribute("ID"), encrypt: encrypted, sessionIndex: sessionIndex), relayState));

        Assert.Equal("/me", response.Headers.Location?.OriginalString);
        var claims = await (await sp.SendAsync("/me")).Content.ReadAsStringAsync();
        Assert.Contains(ClaimTypes.NameIdentifier + "=alice", claims);
        Assert.Contains("email=alice@example.test", claims);
        Assert.False(sp.HasCookie("Saml2pCorrelation"));
    }

    [Theory]
    [InlineData("signature", "SignatureInvalid")]
    [InlineData("destination", "InvalidAssertionConsumerServiceUrl")]
    [InlineData("expired", "IssueInstantPast")]
    [InlineData("inResponseTo", "Invalid InResponseTo value")]
    [InlineData("issuer", "InvalidIdentityProvider")]
    [InlineData("relayState", "Invalid RelayState value")]
    [InlineData("sigAlg", "SignatureAlgorithmMissing")]
    public async Task Acs_ResponseBreakingARule_IsRefusedWithTheCodesError(string fault, string error)
    {
        using var sp = new SpHost();
        var (request, relayState) = await sp.ChallengeAsync();
        var id = (string)request.Attribute("ID");
        var response = fault switch
        {
            "signature" => await SpHost.Response(id, signer: SpHost.OtherCert),
            "destination" => await SpHost.Response(id, destination: "https://elsewhere.test/saml/acs"),
            "expired" => await SpHost.Response(id, issued: DateTime.UtcNow.AddHours(-1)),
            "inResponseTo" => await SpHost.Response("_another"),
            "issuer" => await SpHost.Response(id, issuer: "https://unknown.test"),
            _ => await SpHost.Response(id)
        };

        // "sigAlg": the redirect binding with a Signature but no SigAlg parameter.
        var refusal = await Assert.ThrowsAnyAsync<Exception>(async () => await (fault == "sigAlg"
            ? sp.SendAsync("/saml/acs?" + Regex.Replace(await sp.RedirectQuery(response, "SAMLResponse", relayState), "&SigAlg=[^&]*", ""))
            : sp.SendAsync("/saml/acs", SpHost.Form(response, fault == "relayState" ? "other" : relayState))));

        Assert.Contains(error, refusal.InnerException?.Message ?? refusal.Message);
        Assert.Equal("", await (await sp.SendAsync("/me")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Acs_UnsolicitedResponse_SignsInOnTheCompletionPathOnlyWithIdpInitiatedSso()
    {
        string keptRelayState = null;
        using var sp = new SpHost(configure: o =>
        {
            o.AllowIdpInitiatedSso = true;
            o.IdPInitiatedSsoCompletionPath = "/welcome";
            o.AllowedIdpInitiatedRelayStates.Add("allowed");
            o.Events.OnTicketReceived = context =>
            {
                keptRelayState = context.Properties.Items.TryGetValue("RelayState", out var value) ? value : null;
                return Task.CompletedTask;
            };
        });

        foreach (var (relayState, kept) in new[] { ("allowed", "allowed"), ("other", null) })
        {
            var response = await sp.SendAsync("/saml/acs", SpHost.Form(await SpHost.Response(null), relayState));

            Assert.Equal("/welcome", response.Headers.Location?.OriginalString);
            Assert.Equal(kept, keptRelayState);
        }
        Assert.Contains(ClaimTypes.NameIdentifier + "=alice", await (await sp.SendAsync("/me")).Content.ReadAsStringAsync());

        using var refusing = new SpHost();
        var unsolicited = SpHost.Form(await SpHost.Response(null), "allowed");
        var refusal = await Assert.ThrowsAnyAsync<Exception>(() => refusing.SendAsync("/saml/acs", unsolicited));
        Assert.Contains("IdP-initiated SSO is not enabled", refusal.InnerException?.Message ?? refusal.Message);
        Assert.Equal("", await (await refusing.SendAsync("/me")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Metadata_IsTheSignedEntityDescriptorWithEndpointsAndKeys()
    {
        using var sp = new SpHost();
        var response = await sp.SendAsync("/saml");

        Assert.Equal("application/samlmetadata+xml", response.Content.Headers.ContentType?.MediaType);
        var xml = (await response.Content.ReadAsStringAsync()).CreateFromString().DocumentElement!;
        var metadata = XElement.Parse(xml.OuterXml);
        var descriptor = metadata.Element(Md + "SPSSODescriptor")!;
        Assert.Equal(SpHost.SpId, (string)metadata.Attribute("entityID"));
        Assert.Equal(SpHost.Acs, (string)descriptor.Element(Md + "AssertionConsumerService")?.Attribute("Location"));
        Assert.Equal(SpHost.SloPath, (string)descriptor.Element(Md + "SingleLogoutService")?.Attribute("Location"));
        Assert.Equal("https://localhost/saml/ars", (string)descriptor.Element(Md + "ArtifactResolutionService")?.Attribute("Location"));
        Assert.Equal(["encryption", "signing"], descriptor.Elements(Md + "KeyDescriptor").Select(k => (string)k.Attribute("use")).Order());
        Assert.True((await sp.Get<ISamlSignatureValidationService>().ValidateXmlSignature(xml, [SpHost.SpCert])).IsValid);
    }

    [Fact]
    public async Task SignOut_SendsALogoutRequest_AndTheIdpsLogoutResponseCompletesIt()
    {
        using var sp = new SpHost();
        await sp.SignInAsync();

        var location = (await sp.SendAsync("/logout")).Headers.Location!;
        Assert.Equal(SpHost.Slo, location.GetLeftPart(UriPartial.Path));
        var query = HttpUtility.ParseQueryString(location.Query);
        var logout = SpHost.Inflate(query["SAMLRequest"]);
        Assert.Equal("alice", logout.Element(XNamespace.Get(Saml2Constants.Namespace) + "NameID")?.Value);
        Assert.True(sp.HasCookie("Saml2pCorrelation"));

        var answer = await sp.RedirectQuery(new SamlResponse
        {
            Type = "LogoutResponse", Issuer = new EntityId(SpHost.IdpId), Destination = new Uri(SpHost.SloPath), InResponseTo = new Saml2Id((string)logout.Attribute("ID")),
            IssueInstant = DateTime.UtcNow.ToSamlDateTimeString(), Status = new SamlResponseStatus(Success)
        }, "SAMLResponse", query["RelayState"]);
        var done = await sp.SendAsync("/saml/slo?" + answer);

        Assert.Equal("/bye", done.Headers.Location?.OriginalString);
        Assert.False(sp.HasCookie("Saml2pCorrelation"));
    }

    [Fact]
    public async Task IdpLogoutRequest_SignsTheUserOut_AndAnswersWithALogoutResponse()
    {
        using var sp = new SpHost();
        await sp.SignInAsync();
        Assert.True(sp.HasCookie(".AspNetCore.cookie"));
        var request = new SamlRequest
        {
            Type = "LogoutRequest", Issuer = new EntityId(SpHost.IdpId), Destination = new Uri(SpHost.SloPath),
            IssueInstant = DateTime.UtcNow.ToSamlDateTimeString(), NameId = new Saml2NameIdentifier("alice")
        };

        var response = await sp.SendAsync("/saml/slo?" + await sp.RedirectQuery(request, "SAMLRequest", "idp-state"));

        Assert.False(sp.HasCookie(".AspNetCore.cookie"));
        var location = response.Headers.Location!;
        Assert.Equal(SpHost.Slo, location.GetLeftPart(UriPartial.Path));
        var query = HttpUtility.ParseQueryString(location.Query);
        var answer = SpHost.Inflate(query["SAMLResponse"]);
        Assert.Equal(request.Id.Value, (string)answer.Attribute("InResponseTo"));
        Assert.Equal(Success, (string)answer.Element(Protocol + "Status")?.Element(Protocol + "StatusCode")?.Attribute("Value"));
        Assert.Equal("idp-state", query["RelayState"]);
    }

    [Theory]
    [InlineData(Success)]
    [InlineData("urn:oasis:names:tc:SAML:2.0:status:Responder")]
    public async Task ArtifactAtTheAcs_IsResolvedOverTheBackChannel_AndSignsTheUserInOnlyWhenItsStatusIsSuccess(string status)
    {
        using var sp = new SpHost();
        var (request, relayState) = await sp.ChallengeAsync();
        var artifact = sp.Get<ISamlArtifactService>().CreateArtifact(SpHost.IdpId, 0);
        sp.ArtifactResolutionService = async soap =>
        {
            var resolve = XElement.Parse(soap).Descendants(Protocol + "ArtifactResolve").Single();
            Assert.Equal(artifact, resolve.Element(Protocol + "Artifact")?.Value);
            var answer = new SamlArtifactResponse
            {
                Issuer = new EntityId(SpHost.IdpId), InResponseTo = new Saml2Id((string)resolve.Attribute("ID")), IssueInstant = DateTime.UtcNow.ToSamlDateTimeString(),
                Status = new SamlResponseStatus(status), SamlMessageXml = (await SpHost.Response((string)request.Attribute("ID"))).OuterXml
            };
            return await sp.Get<ISamlBindingService>().CreateSoapBindingPayload(new SoapBindingRequest
            {
                Message = answer.ToXml(), SigningCertificate = SpHost.IdpCert, SigningOptions = new SigningOptions(), SignatureAlgorithm = new SigningOptions().SignatureAlgorithm
            });
        };

        var url = $"/saml/acs?SAMLart={Uri.EscapeDataString(artifact)}&RelayState={relayState}";
        if (status != Success)
        {
            var refusal = await Assert.ThrowsAnyAsync<Exception>(() => sp.SendAsync(url));
            Assert.Contains("Invalid Saml Artifact Response", refusal.InnerException?.Message ?? refusal.Message);
            return;
        }

        var response = await sp.SendAsync(url);

        Assert.Equal("/me", response.Headers.Location?.OriginalString);
        Assert.Contains(ClaimTypes.NameIdentifier + "=alice", await (await sp.SendAsync("/me")).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ArtifactResolveAtTheSpsArs_IsAnsweredOnceWithTheStoredRequest()
    {
        using var sp = new SpHost(SamlBindingTypes.HttpArtifact);
        var artifact = HttpUtility.ParseQueryString((await sp.SendAsync("/login")).Headers.Location!.Query)["SAMLart"];
        var resolve = await sp.Get<ISamlFactory<ISamlArtifactResolutionRequestGenerator>>()
            .Create(new SamlSpOptions { SigningCertificate = SpHost.IdpCert, SigningOptions = new SigningOptions() })
            .CreateArtifactResolveRequest(new EntityId(SpHost.IdpId), artifact, new Uri("https://localhost/saml/ars"));

        var response = await sp.SendAsync("/saml/ars", content: new StringContent(resolve.SoapMessage, Encoding.UTF8, "text/xml"));

        var answer = XElement.Parse(await response.Content.ReadAsStringAsync()).Descendants(Protocol + "ArtifactResponse").Single();
        Assert.Equal(resolve.Message.Id.Value, (string)answer.Attribute("InResponseTo"));
        Assert.Equal(SpHost.Sso, (string)answer.Element(Protocol + "AuthnRequest")?.Attribute("Destination"));
        Assert.Null(await sp.Get<ISamlArtifactStore>().Get(artifact));
    }

    [Fact]
    public async Task IdpSettingsFromAMetadataFile_DriveSignIn()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, $"""
            <EntityDescriptor xmlns="urn:oasis:names:tc:SAML:2.0:metadata" entityID="{SpHost.IdpId}">
              <IDPSSODescriptor protocolSupportEnumeration="urn:oasis:names:tc:SAML:2.0:protocol">
                <KeyDescriptor use="signing"><KeyInfo xmlns="http://www.w3.org/2000/09/xmldsig#"><X509Data>
                  <X509Certificate>{Convert.ToBase64String(SpHost.IdpCert.RawData)}</X509Certificate></X509Data></KeyInfo></KeyDescriptor>
                <SingleSignOnService Binding="urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" Location="https://idp.test/from-metadata"/>
              </IDPSSODescriptor>
            </EntityDescriptor>
            """);
        using var sp = new SpHost(configure: o =>
        {
            o.IdentityProviderOptions = null;
            o.IdentityProviderMetadataAddress = path;
            o.RequireValidMetadataSignature = false;
        });

        var (request, relayState) = await sp.ChallengeAsync();
        var response = await sp.SendAsync("/saml/acs", SpHost.Form(await SpHost.Response((string)request.Attribute("ID")), relayState));

        Assert.Equal("https://idp.test/from-metadata", (string)request.Attribute("Destination"));
        Assert.Equal("/me", response.Headers.Location?.OriginalString);
        File.Delete(path);
    }

    [Theory]
    [InlineData(null, "eyJhdWQiOjJ9.c2lnbmF0dXJl", "Licensee has not been configured")]
    [InlineData("Example Ltd", " ", "License key has not been configured")]
    [InlineData("Example Ltd", "eyJhdWQiOjJ9.c2lnbmF0dXJl", "License Invalid")]
    public async Task WithoutAValidLicence_TheHandlerRefusesEveryRequest(string licensee, string key, string reason)
    {
        using var sp = new SpHost(configure: o => { o.Licensee = licensee; o.LicenseKey = key; }, licensed: false);

        var refusal = await Assert.ThrowsAsync<InvalidLicenseException>(() => sp.SendAsync("/login"));

        Assert.Contains(reason, refusal.Message);
    }
}
