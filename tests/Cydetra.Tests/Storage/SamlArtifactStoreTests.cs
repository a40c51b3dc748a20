using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.EntityFramework.DbContexts;
using Cydetra.Saml.EntityFramework.Extensions;
using Cydetra.Saml.EntityFramework.Stores;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cydetra.Tests.Storage;

public sealed class SamlArtifactStoreTests : IDisposable
{
    private readonly SqliteConnection connection = new("DataSource=:memory:");
    private readonly Microsoft.Extensions.DependencyInjection.ServiceProvider services;
    private readonly IServiceScope scope;
    private readonly SamlArtifactDbContext context;
    private readonly ISamlArtifactStore store;

    public SamlArtifactStoreTests()
    {
        // The in-memory database exists only while this connection stays open, so it is opened
        // first, shared by every context and disposed last.
        this.connection.Open();
        this.services = new ServiceCollection()
            .AddLogging()
            .AddSamlSpCoreRegistrations()
            .AddSamlArtifactStore(o => o.ConfigureDbContext = b => b.UseSqlite(this.connection))
            .BuildServiceProvider();
        this.scope = this.services.CreateScope();
        this.context = this.scope.ServiceProvider.GetRequiredService<SamlArtifactDbContext>();
        // A fresh in-memory database has no tables, so the schema is created before the store is
        // used.
        this.context.Database.EnsureCreated();
        this.store = this.scope.ServiceProvider.GetRequiredService<ISamlArtifactStore>();
    }

    public void Dispose()
    {
        this.scope.Dispose();
        this.services.Dispose();
        this.connection.Dispose();
    }

    private static SamlArtifactData Data(string message, string entityId = "https://sp.test") => new()
    {
        EntityId = entityId,
        MessageType = "Response",
        Message = message,
        CreationTime = DateTime.UtcNow,
        Expiration = DateTime.UtcNow.AddMinutes(5),
    };

    [Fact]
    public async Task StoredArtifact_IsFoundUntilRemoved_InPlaceOfTheInMemoryStore()
    {
        // The store added by AddSamlArtifactStore must be the one resolved, in place of the
        // in-memory store.
        Assert.IsType<SamlArtifactStore>(this.store);

        await this.store.Store("AAQAAMh48", Data("<Response/>"));
        var found = await this.store.Get("AAQAAMh48");

        Assert.Equal(("https://sp.test", "Response", "<Response/>"), (found.EntityId, found.MessageType, found.Message));
        Assert.Null(await this.store.Get("unknown"));
        await this.store.Remove("AAQAAMh48");
        Assert.Null(await this.store.Get("AAQAAMh48"));
    }

    [Fact]
    public async Task Store_KeysTheRowByTheArtifactHash_AndKeepsTheFirstMessage()
    {
        await this.store.Store("AAQAAMh48", Data("first"));
        // Storing again under the same artifact must not overwrite the row written by the first
        // call.
        await this.store.Store("AAQAAMh48", Data("second"));

        // AsNoTracking reads the rows from the database instead of entities the shared context may
        // still track.
        var row = Assert.Single(await this.context.SamlArtifacts.AsNoTracking().ToListAsync());
        // The row key is a hash of the artifact, not the artifact text itself.
        Assert.Equal("7/jhNx693l/Q6mIo5cNmi8jDD4W7UxgbvQsc9I/Ckrg=", row.Key);
        Assert.Equal("first", row.Message);
    }

    [Fact]
    public async Task Store_PassesOnAFailedSave()
    {
        // A null EntityId makes the save fail; the exception must reach the caller and no row may
        // remain.
        await Assert.ThrowsAsync<DbUpdateException>(() => this.store.Store("AAQAAMh48", Data("<Response/>", entityId: null)));

        Assert.Empty(await this.context.SamlArtifacts.AsNoTracking().ToListAsync());
    }

    [Theory]
    [InlineData(" ", true)]
    [InlineData("AAQAAMh48", false)]
    public async Task Store_RefusesABlankArtifactOrNoData(string artifact, bool withData)
    {
        // Both a whitespace artifact and null data must raise ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => this.store.Store(artifact, withData ? Data("m") : null));
    }
}
