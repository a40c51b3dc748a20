using System.Security.Cryptography.X509Certificates;
using Cydetra.DynamicAuthenticationProviders;
using Cydetra.DynamicAuthenticationProviders.Caching;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.License;
using Cydetra.DynamicAuthenticationProviders.Serializers;
using Cydetra.DynamicAuthenticationProviders.Services;
using Cydetra.DynamicAuthenticationProviders.Stores;
using Cydetra.Tests.Saml;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Xunit;

namespace Cydetra.Tests.DynamicProviders;

public class DynamicProvidersTests
{
    /// <summary>
    /// An assembly-qualified type name. The "bad" entry below gives a bare name that cannot be
    /// resolved, so it is dropped.
    /// </summary>
    private const string OidcHandler = "Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectHandler, Microsoft.AspNetCore.Authentication.OpenIdConnect";

    private static ServiceProvider Build(Action<IDynamicAuthenticationBuilder> store, Action<IServiceCollection> more = null)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddAuthentication();
        store(services.AddDynamicProviders().AddOpenIdConnect());
        more?.Invoke(services);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task JsonStore_GivesStoredOidcSchemesWithTheirOptions_AndSkipsABadEntry()
    {
        var path = Path.GetTempFileName();
        // With $$ single braces stay literal JSON and {{...}} interpolates. Entry "two" gives its
        // options as a JSON string, not an object, and both forms are read.
        File.WriteAllText(path, $$"""
            [ { "Name": "one", "DisplayName": "One", "HandlerType": "{{OidcHandler}}",
                "Options": { "Authority": "https://idp.one.test", "ClientId": "c1", "Scope": [ "openid", "email" ], "CallbackPath": "/cb-one" } },
              { "Name": "two", "DisplayName": "Two", "HandlerType": "{{OidcHandler}}",
                "Options": "{ \"Authority\": \"https://idp.two.test\", \"ClientId\": \"c2\" }" },
              { "Name": "bad", "DisplayName": "Bad", "HandlerType": "OpenIdConnectHandler", "Options": {} } ]
            """);
        using var sp = Build(b => b.AddJsonStore(o => o.Path = path));

        // Behind the licence check: the provider's own loading of the stored schemes.
        var stored = (await sp.GetRequiredService<IAuthenticationSchemeStore>().GetAllSchemes()).ToList();
        var provider = (DynamicAuthenticationSchemeProvider)sp.GetRequiredService<IAuthenticationSchemeProvider>();
        // The unresolvable entry is left out, and no exception is raised.
        var schemes = await provider.TryLoadSchemes(stored.Cast<AuthenticationScheme>().ToList(), stored);

        Assert.Equal(new[] { "one", "two" }, schemes.Select(s => s.Name));
        var one = sp.GetRequiredService<IOptionsMonitor<OpenIdConnectOptions>>().Get("one");
        Assert.Equal("https://idp.one.test", one.Authority);
        Assert.Equal("c1", one.ClientId);
        // The stored scopes replace the default openid and profile scopes rather than adding to
        // them.
        Assert.Equal(new[] { "openid", "email" }, one.Scope);
        Assert.Equal("/cb-one", one.CallbackPath);
        Assert.Equal("c2", sp.GetRequiredService<IOptionsMonitor<OpenIdConnectOptions>>().Get("two").ClientId);
        File.Delete(path);
    }

    [Fact]
    public async Task InMemoryStore_SchemeAddedAtRunTime_IsFoundWithItsOptions()
    {
        using var sp = Build(b => b.AddStore<InMemoryAuthenticationSchemeStore>());
        var store = sp.GetRequiredService<IAuthenticationSchemeStore>();
        // A scheme added at run time has no options in the monitor until it is loaded through the
        // options monitor service.
        await store.AddScheme(new DynamicAuthenticationScheme("late", "Late", typeof(OpenIdConnectHandler),
            new OpenIdConnectOptions { Authority = "https://late.test", ClientId = "late-client" }));

        var found = await store.GetScheme("late");
        await sp.GetRequiredService<IOptionsMonitorService>().LoadSchemes(new[] { found });

        Assert.Equal("late-client", sp.GetRequiredService<IOptionsMonitor<OpenIdConnectOptions>>().Get("late").ClientId);
    }

    /// <summary>
    /// The cache lasts 5 minutes and the clock moves 6, so the second query must reload. Each load
    /// names its scheme "s" plus the load count, which shows which load served the query.
    /// </summary>
    [Fact]
    public async Task Caching_ReloadsTheSchemeListOnlyAfterTheCacheDuration()
    {
        var loads = 0;
        var clock = new Clock { UtcNow = DateTimeOffset.UtcNow };
        using var sp = Build(b => b.AddStore<InMemoryAuthenticationSchemeStore>().AddCaching(o => o.CacheDuration = TimeSpan.FromMinutes(5)), s =>
        {
            // The test's own loader stands behind the licence check that the real loader makes.
            s.AddSingleton<Func<Task<IEnumerable<AuthenticationScheme>>>>(() =>
            {
                loads++;
                return Task.FromResult<IEnumerable<AuthenticationScheme>>(new[] { new AuthenticationScheme("s" + loads, null, typeof(OpenIdConnectHandler)) });
            });
            // The settable clock replaces real time, so expiry is decided without waiting.
            s.AddSingleton<IDateTimeProvider>(clock);
        });
        var provider = sp.GetRequiredService<IAuthenticationSchemeProvider>();
        Assert.IsType<CachedDynamicAuthenticationSchemeProvider>(provider);

        Assert.NotNull(await provider.GetSchemeAsync("s1"));
        // A second query within the cache window is served without loading again.
        Assert.Single(await provider.GetRequestHandlerSchemesAsync());
        Assert.Equal(1, loads);

        clock.UtcNow = clock.UtcNow.AddMinutes(6);
        Assert.Equal("s2", (await provider.GetAllSchemesAsync()).Single().Name);
        Assert.Equal(2, loads);
    }

    /// <summary>
    /// A null key throws ArgumentNullException; a key that is not a valid licence throws
    /// InvalidLicenseException.
    /// </summary>
    [Theory]
    [InlineData(null, "Licensee", typeof(ArgumentNullException))]
    [InlineData("eyJhdWQiOjR9.c2lnbmF0dXJl", "Licensee", typeof(InvalidLicenseException))]
    public async Task EverySchemeQuery_IsRefusedWithoutAValidLicence(string key, string licensee, Type expected)
    {
        var services = new ServiceCollection().AddLogging();
        services.AddAuthentication();
        services.AddDynamicProviders(o => { o.LicenseKey = key; o.Licensee = licensee; }).AddStore<InMemoryAuthenticationSchemeStore>();
        using var sp = services.BuildServiceProvider();
        var provider = sp.GetRequiredService<IAuthenticationSchemeProvider>();

        // All three query methods refuse; none is left unchecked.
        await Assert.ThrowsAsync(expected, () => provider.GetAllSchemesAsync());
        await Assert.ThrowsAsync(expected, () => provider.GetSchemeAsync("any"));
        await Assert.ThrowsAsync(expected, () => provider.GetRequestHandlerSchemesAsync());
    }

    [Fact]
    public void Converters_WriteAndReadBackTheSameOptions()
    {
        var settings = new DynamicAuthenticationSchemeOptions().SerializerSettings;
        settings.Converters.Add(new OpenIdConnectOptionsConverter());
        var options = new OpenIdConnectOptions { Authority = "https://idp.test", ClientId = "cid", ClientSecret = "secret", CallbackPath = "/cb", UsePkce = false };
        options.Scope.Add("profile");

        var back = JsonConvert.DeserializeObject<OpenIdConnectOptions>(JsonConvert.SerializeObject(options, settings), settings);

        // CallbackPath is a PathString, so it is compared by its Value.
        Assert.Equal(new[] { options.Authority, options.ClientId, options.ClientSecret, options.CallbackPath.Value },
            new[] { back.Authority, back.ClientId, back.ClientSecret, back.CallbackPath.Value });
        Assert.Equal(options.Scope, back.Scope);
        // UsePkce defaults to true, so a false read back shows the setting was carried through.
        Assert.False(back.UsePkce);

        using var cert = TestCertificate.Create("convert");
        var certBack = JsonConvert.DeserializeObject<X509Certificate2>(JsonConvert.SerializeObject(cert, settings), settings);
        Assert.Equal(cert.Thumbprint, certBack.Thumbprint);
        // The round trip keeps the private key, not just the public certificate.
        Assert.True(certBack.HasPrivateKey);
    }

    /// <summary>
    /// A clock whose time the test sets by hand.
    /// </summary>
    private class Clock : IDateTimeProvider
    {
        public DateTimeOffset UtcNow { get; set; }
    }
}
