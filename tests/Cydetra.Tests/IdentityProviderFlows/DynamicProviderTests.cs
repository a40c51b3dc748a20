using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;
using Cydetra.Saml.DuendeIdentityServer.EntityFramework.Stores;
using Cydetra.Tests.Saml2pServiceProvider;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Mappers;
using Duende.IdentityServer.Stores;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;
using StoredProvider = Duende.IdentityServer.Models.IdentityProvider;

namespace Cydetra.Tests.IdentityProviderFlows;

/// <summary>
/// Covers SAML records in IdentityServer's dynamic provider store: the options they give and how
/// the EF store tells them from other types.
/// </summary>
public class DynamicProviderTests
{
    /// <summary>A stored SAML identity provider, its options kept as JSON in the record's properties.</summary>
    private static SamlDynamicIdentityProvider Partner() => new()
    {
        Scheme = "partner",
        DisplayName = "Partner",
        SamlAuthenticationOptions = new Saml2pAuthenticationOptions
        {
            ServiceProviderOptions = new SpOptions { EntityId = "https://idp.test/partner" },
            IdentityProviderOptions = new IdpOptions
            {
                EntityId = "https://partner.test",
                SingleSignOnEndpoint = new SamlEndpoint("https://partner.test/sso", SamlBindingTypes.HttpPost),
                SigningCertificates = { SpHost.IdpCert }
            }
        }
    };

    [Fact]
    public void AStoredSaml2pRecord_GivesTheConfiguredOptionsOfItsScheme()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddIdentityServer().AddSamlDynamicProvider(o => o.SignInScheme = "cookie");
#pragma warning disable CS0618 // the plug-in's own in-memory store
        services.AddSingleton<IIdentityProviderStore>(new Cydetra.Saml.DuendeIdentityServer.Stores.InMemoryIdentityProviderStore([Partner()]));
#pragma warning restore CS0618
        using var provider = services.BuildServiceProvider();
        // Makes a context current whose services are this provider before any scheme options are
        // read.
        provider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = provider };

        // Dynamic scheme options are named by the record's Scheme.
        var options = provider.GetRequiredService<IOptionsMonitor<Saml2pAuthenticationOptions>>().Get("partner");

        Assert.Equal(typeof(Saml2pAuthenticationHandler), provider.GetRequiredService<IdentityServerOptions>().DynamicProviders.FindProviderType("saml2p").HandlerType);
        Assert.Equal("https://idp.test/partner", options.ServiceProviderOptions.EntityId);
        Assert.Equal(("https://partner.test", "https://partner.test/sso", SamlBindingTypes.HttpPost),
            (options.IdentityProviderOptions.EntityId, options.IdentityProviderOptions.SingleSignOnEndpoint.Endpoint.OriginalString, options.IdentityProviderOptions.SingleSignOnEndpoint.BindingType));
        Assert.Equal(SpHost.IdpCert.Thumbprint, Assert.Single(options.IdentityProviderOptions.SigningCertificates).Thumbprint);
        // Only SignInScheme is configured, yet SignOutScheme must come out the same.
        Assert.Equal(("cookie", "cookie"), (options.SignInScheme, options.SignOutScheme));
        // A scheme with no stored record gets unconfigured options, so IdentityProviderOptions
        // stays null.
        Assert.Null(provider.GetRequiredService<IOptionsMonitor<Saml2pAuthenticationOptions>>().Get("other").IdentityProviderOptions);
    }

    [Fact]
    public async Task SamlIdentityProviderStore_GivesSaml2pRowsAsSamlProvidersWithTheirOptions_AndLeavesOtherTypesToTheBaseStore()
    {
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var services = new ServiceCollection().AddLogging();
        // SamlIdentityProviderStore replaces the default store over the same configuration
        // database.
        services.AddIdentityServer().AddConfigurationStore(db => db.UseSqlite(connection)).AddIdentityProviderStore<SamlIdentityProviderStore>();
        using var provider = services.BuildServiceProvider();
        var context = provider.CreateScope().ServiceProvider.GetRequiredService<ConfigurationDbContext>();
        context.Database.EnsureCreated();
        // One saml2p row and one "oidc" row, to show that only saml2p rows become SAML providers.
        context.IdentityProviders.AddRange(Partner().ToEntity(), new StoredProvider("oidc") { Scheme = "google" }.ToEntity());
        await context.SaveChangesAsync();
        // The store comes from a fresh scope, so it reads the saved rows rather than entities
        // tracked by the context above.
        var store = provider.CreateScope().ServiceProvider.GetRequiredService<IIdentityProviderStore>();

        var saml = Assert.IsType<SamlDynamicIdentityProvider>(await store.GetBySchemeAsync("partner"));
        var other = await store.GetBySchemeAsync("google");

        Assert.Equal(("Partner", "https://partner.test"), (saml.DisplayName, saml.SamlAuthenticationOptions.IdentityProviderOptions.EntityId));
        Assert.Equal("oidc", Assert.IsType<StoredProvider>(other).Type);
    }
}
