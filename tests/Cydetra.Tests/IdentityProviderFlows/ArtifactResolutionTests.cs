using System.Text;
using System.Web;
using System.Xml.Linq;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.EntityFramework;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.Generators;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using Cydetra.Saml.Services;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cydetra.Tests.IdentityProviderFlows;

public class ArtifactResolutionTests
{
    private static readonly XNamespace Assertion = "urn:oasis:names:tc:SAML:2.0:assertion", Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";

    [Fact]
    public async Task SignOnWithServiceProvidersAndArtifactsInSqlite_DeliversAnArtifact_ResolvedOnceOverSoapAtTheArs()
    {
        // An in-memory SQLite database lives only while this connection is open. Both stores share
        // the connection and so see one database.
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        using var idp = new IdpHost(builder => builder
            .AddSamlConfigurationStore(o => o.ConfigureDbContext = db => db.UseSqlite(connection))
            .AddSamlArtifactStore(o => o.ConfigureDbContext = db => db.UseSqlite(connection)));
        using (var scope = idp.Services.CreateScope())
        {
            var providers = scope.ServiceProvider.GetRequiredService<SamlConfigurationDbContext>();
            // EnsureCreated does nothing once the database has tables, so the artifact context
            // cannot use it after this call. Its tables are created directly instead.
            providers.Database.EnsureCreated();
            scope.ServiceProvider.GetRequiredService<SamlArtifactDbContext>().GetService<IRelationalDatabaseCreator>().CreateTables();
            // The ACS uses the artifact binding, so sign-on answers with a SAMLart in the redirect
            // instead of a posted response.
            providers.ServiceProviders.Add(IdpHost.ServiceProvider(IdpHost.SpId, IdpHost.Acs, IdpHost.Slo, SamlConstants.BindingUris.HttpArtifact).ToEntity());
            providers.SaveChanges();
        }

        var atAcs = (await idp.SignOnAsync()).Headers.Location!;
        Assert.Equal(IdpHost.Acs, atAcs.GetLeftPart(UriPartial.Path));
        var artifact = HttpUtility.ParseQueryString(atAcs.Query)["SAMLart"];
        // Exactly one artifact is stored for the one sign-on.
        Assert.Equal(1, await idp.Services.CreateScope().ServiceProvider.GetRequiredService<SamlArtifactDbContext>().SamlArtifacts.CountAsync());

        // The request is signed with SpCert, the signing certificate registered for this service
        // provider.
        var resolve = await idp.Services.CreateScope().ServiceProvider.GetRequiredService<ISamlFactory<ISamlArtifactResolutionRequestGenerator>>()
            .Create(new SamlSpOptions { SigningCertificate = IdpHost.SpCert, SigningOptions = new SigningOptions() })
            .CreateArtifactResolveRequest(new EntityId(IdpHost.SpId), artifact, new Uri(IdpHost.IdpId + "/saml/ars"));
        // Each call re-sends the same ArtifactResolve message.
        async Task<XElement> ResolveAsync() => XElement.Parse(await (await idp.SendAsync("/saml/ars",
            content: new StringContent(resolve.SoapMessage, Encoding.UTF8, "text/xml"))).Content.ReadAsStringAsync()).Descendants(Protocol + "ArtifactResponse").Single();

        var answer = await ResolveAsync();
        Assert.Equal(resolve.Message.Id.Value, (string)answer.Attribute("InResponseTo"));
        var response = answer.Element(Protocol + "Response")!;
        Assert.Equal(IdpHost.Acs, (string)response.Attribute("Destination"));
        Assert.Equal("alice", response.Descendants(Assertion + "NameID").Single().Value);
        // A second resolution of the same artifact gets an ArtifactResponse with no Response in
        // it, so an artifact resolves once only.
        Assert.Null((await ResolveAsync()).Element(Protocol + "Response"));
    }
}
