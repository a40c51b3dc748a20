using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Extensions;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using Cydetra.Tests.Saml;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using PartnerModel = Cydetra.Saml.Models.ServiceProvider;

namespace Cydetra.Tests.Storage;

public sealed class ServiceProviderStoreTests : IDisposable
{
    private const string Post = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
    private readonly SqliteConnection connection = new("DataSource=:memory:");
    private readonly Microsoft.Extensions.DependencyInjection.ServiceProvider services;
    private readonly IServiceScope scope;
    private readonly SamlConfigurationDbContext context;

    public ServiceProviderStoreTests()
    {
        // The in-memory database lives only while this connection is open, so it is opened first
        // and disposed last.
        this.connection.Open();
        this.services = new ServiceCollection()
            .AddSamlConfigurationStore(o => o.ConfigureDbContext = b => b.UseSqlite(this.connection))
            .BuildServiceProvider();
        this.scope = this.services.CreateScope();
        this.context = this.scope.ServiceProvider.GetRequiredService<SamlConfigurationDbContext>();
        this.context.Database.EnsureCreated();
    }

    public void Dispose()
    {
        this.scope.Dispose();
        this.services.Dispose();
        this.connection.Dispose();
    }

    [Fact]
    public async Task SavedServiceProviders_ComeBackFromTheStoreAsModels()
    {
        var signing = TestCertificate.Create("signing");
        var encryption = TestCertificate.Create("encryption");
        // Rows are written through the context with ToEntity, without the store, so the asserts
        // below check how the store maps them back to models.
        this.context.ServiceProviders.AddRange(
            new PartnerModel
            {
                EntityId = "https://sp.one.test",
                AllowIdpInitiatedSso = true,
                AssertionConsumerServices = [new Service(Post, "https://sp.one.test/acs", 1, true)],
                SingleLogoutServices = [new Service(Post, "https://sp.one.test/slo")],
                SigningCertificates = [signing],
                EncryptionCertificate = encryption,
                EncryptAssertions = true,
                ClaimsMapping = new Dictionary<string, string> { ["email"] = "mail" },
                RequireAuthenticationRequestsSigned = false,
            }.ToEntity(),
            new PartnerModel { EntityId = "https://sp.two.test" }.ToEntity());
        await this.context.SaveChangesAsync();
        var store = this.scope.ServiceProvider.GetRequiredService<IServiceProviderStore>();

        var found = await store.FindServiceProviderByEntityId("https://sp.one.test");

        Assert.True(found.AllowIdpInitiatedSso);
        var acs = Assert.Single(found.AssertionConsumerServices);
        Assert.Equal((Post, "https://sp.one.test/acs", 1, true), (acs.Binding, acs.Location, acs.Index, acs.IsDefault));
        Assert.Equal("https://sp.one.test/slo", Assert.Single(found.SingleLogoutServices).Location);
        // A service provider saved with no artifact resolution services comes back with an empty
        // list, not null.
        Assert.Empty(found.ArtifactResolutionServices);
        Assert.Equal(signing.Thumbprint, Assert.Single(found.SigningCertificates).Thumbprint);
        // Certificates come back as new instances, so they are compared by thumbprint.
        Assert.Equal(encryption.Thumbprint, found.EncryptionCertificate.Thumbprint);
        Assert.True(found.EncryptAssertions);
        Assert.Equal("mail", Assert.Single(found.ClaimsMapping, m => m.Key == "email").Value);
        Assert.False(found.RequireAuthenticationRequestsSigned);
        // A service provider without an encryption certificate maps back to a null certificate.
        Assert.Null((await store.FindServiceProviderByEntityId("https://sp.two.test")).EncryptionCertificate);
        // Only the first service provider sets AllowIdpInitiatedSso, so only it may be returned
        // here.
        Assert.Equal("https://sp.one.test", Assert.Single(await store.GetIdpInitiatedCompatibleSsoServiceProviders()).EntityId);
        // The ids are sorted before comparing, since the store's order is not part of what is
        // tested.
        Assert.Equal(["https://sp.one.test", "https://sp.two.test"], (await store.GetAllEntityIds()).Order());
        // An unknown entity id gives null rather than an exception.
        Assert.Null(await store.FindServiceProviderByEntityId("https://unknown.test"));
    }

    [Theory]
    [InlineData(" ")]
    public async Task FindServiceProviderByEntityId_RefusesABlankEntityId(string entityId)
    {
        var store = this.scope.ServiceProvider.GetRequiredService<IServiceProviderStore>();

        // xUnit matches the exact exception type, so a blank id must raise ArgumentException
        // itself, not a subclass.
        await Assert.ThrowsAsync<ArgumentException>(() => store.FindServiceProviderByEntityId(entityId));
    }

    [Fact]
    public async Task ASecondServiceProviderWithTheSameEntityId_IsRejected()
    {
        this.context.ServiceProviders.Add(new PartnerModel { EntityId = "https://sp.test" }.ToEntity());
        await this.context.SaveChangesAsync();
        this.context.ServiceProviders.Add(new PartnerModel { EntityId = "https://sp.test" }.ToEntity());

        // A second row with an EntityId already saved must make the save fail.
        await Assert.ThrowsAsync<DbUpdateException>(() => this.context.SaveChangesAsync());
    }
}
