/*
 * A subset of OpenIdConnectOptions held as nullable properties, so a setting that was never set
 * can be told apart from one set to a default. The copying constructor fills each property from a
 * live options object after the base constructors copy the shared remote and scheme settings.
 * ToOptions goes the other way. It builds a fresh OpenIdConnectOptions, lets the base class write
 * its part, and then overwrites a framework default only where this object holds a value. So a
 * partly filled instance leaves the remaining settings at framework defaults.
 */
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;

namespace Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

public class OpenIdConnectOptionsLite : RemoteAuthenticationOptionsLite
{
    /// <summary>
    /// The parameterless constructor leaves every property declared here null and Scope empty.
    /// ToOptions on such an instance keeps the framework defaults for these members.
    /// </summary>
    public OpenIdConnectOptionsLite()
    {
    }

    /// <summary>
    /// Copies each OpenID Connect setting from a live options instance. Shared remote and scheme
    /// settings are copied first by the base constructors.
    /// </summary>
    public OpenIdConnectOptionsLite(OpenIdConnectOptions options) : base(options)
    {
        if (options is null)
        {
            return;
        }

        Authority = options.Authority;
        ClientId = options.ClientId;
        ClientSecret = options.ClientSecret;
        GetClaimsFromUserInfoEndpoint = options.GetClaimsFromUserInfoEndpoint;
        RequireHttpsMetadata = options.RequireHttpsMetadata;
        MetadataAddress = options.MetadataAddress;
        MaxAge = options.MaxAge;
        SignedOutCallbackPath = options.SignedOutCallbackPath;
        SignedOutRedirectUri = options.SignedOutRedirectUri;
        RefreshOnIssuerKeyNotFound = options.RefreshOnIssuerKeyNotFound;
        AuthenticationMethod = options.AuthenticationMethod;
        Resource = options.Resource;
        ResponseMode = options.ResponseMode;
        ResponseType = options.ResponseType;
        Prompt = options.Prompt;
        // Scope has no setter and can be assigned only in a constructor. Here it takes the source
        // options' own collection instance, so later changes through either object are seen by
        // both.
        Scope = options.Scope;
        RemoteSignOutPath = options.RemoteSignOutPath;
        SignOutScheme = options.SignOutScheme;
        UseTokenLifetime = options.UseTokenLifetime;
        SkipUnrecognizedRequests = options.SkipUnrecognizedRequests;
        DisableTelemetry = options.DisableTelemetry;
        UsePkce = options.UsePkce;
        AutomaticRefreshInterval = options.AutomaticRefreshInterval;
        RefreshInterval = options.RefreshInterval;
        MapInboundClaims = options.MapInboundClaims;
    }

    public string? Authority { get; set; }

    public string? ClientId { get; set; }

    public string? ClientSecret { get; set; }

    public bool? GetClaimsFromUserInfoEndpoint { get; set; }

    public bool? RequireHttpsMetadata { get; set; }

    public string? MetadataAddress { get; set; }

    public TimeSpan? MaxAge { get; set; }

    public PathString? SignedOutCallbackPath { get; set; }

    public string? SignedOutRedirectUri { get; set; }

    public bool? RefreshOnIssuerKeyNotFound { get; set; }

    public OpenIdConnectRedirectBehavior? AuthenticationMethod { get; set; }

    public string? Resource { get; set; }

    public string? ResponseMode { get; set; }

    public string? ResponseType { get; set; }

    public string? Prompt { get; set; }

    /// <summary>
    /// Scope has no setter, so outside the copying constructor it changes only by adding to or
    /// clearing this collection.
    /// </summary>
    public ICollection<string> Scope { get; } = new List<string>();

    public PathString? RemoteSignOutPath { get; set; }

    public string? SignOutScheme { get; set; }

    public bool? UseTokenLifetime { get; set; }

    public bool? SkipUnrecognizedRequests { get; set; }

    public bool? DisableTelemetry { get; set; }

    public bool? UsePkce { get; set; }

    public TimeSpan? AutomaticRefreshInterval { get; set; }
    public TimeSpan? RefreshInterval { get; set; }

    public bool? MapInboundClaims { get; set; }

    /// <summary>
    /// The base overload fills the remote and scheme settings on the new instance before the OpenID
    /// Connect members below are written.
    /// </summary>
    public OpenIdConnectOptions ToOptions()
    {
        var options = new OpenIdConnectOptions();
        ToOptions(options);

        // Authority and ClientId are copied as they are, null included, with no ?? fallback,
        // unlike the members that follow.
        options.Authority = Authority;
        options.ClientId = ClientId;
        // Each ?? keeps the freshly built default when this property is null. Example: UsePkce
        // null leaves options.UsePkce at its default true, while UsePkce false turns PKCE off.
        options.ClientSecret = ClientSecret ?? options.ClientSecret;
        options.GetClaimsFromUserInfoEndpoint =
            GetClaimsFromUserInfoEndpoint ?? options.GetClaimsFromUserInfoEndpoint;
        options.RequireHttpsMetadata = RequireHttpsMetadata ?? options.RequireHttpsMetadata;
        options.MetadataAddress = MetadataAddress ?? options.MetadataAddress;
        options.MaxAge = MaxAge ?? options.MaxAge;
        options.SignedOutCallbackPath = SignedOutCallbackPath ?? options.SignedOutCallbackPath;
        options.SignedOutRedirectUri = SignedOutRedirectUri ?? options.SignedOutRedirectUri;
        options.RefreshOnIssuerKeyNotFound =
            RefreshOnIssuerKeyNotFound ?? options.RefreshOnIssuerKeyNotFound;
        options.AuthenticationMethod = AuthenticationMethod ?? options.AuthenticationMethod;
        options.Resource = Resource ?? options.Resource;
        options.ResponseMode = ResponseMode ?? options.ResponseMode;
        options.ResponseType = ResponseType ?? options.ResponseType;
        options.Prompt = Prompt ?? options.Prompt;
        options.RemoteSignOutPath = RemoteSignOutPath ?? options.RemoteSignOutPath;
        options.SignOutScheme = SignOutScheme ?? options.SignOutScheme;
        options.UseTokenLifetime = UseTokenLifetime ?? options.UseTokenLifetime;
        options.SkipUnrecognizedRequests = SkipUnrecognizedRequests ?? options.SkipUnrecognizedRequests;
        options.DisableTelemetry = DisableTelemetry ?? options.DisableTelemetry;
        options.UsePkce = UsePkce ?? options.UsePkce;
        options.AutomaticRefreshInterval = AutomaticRefreshInterval ?? options.AutomaticRefreshInterval;
        options.RefreshInterval = RefreshInterval ?? options.RefreshInterval;
        options.MapInboundClaims = MapInboundClaims ?? options.MapInboundClaims;

        // The default scopes are replaced only when at least one entry is present. Example: Scope
        // [openid, email] clears the default openid and profile and yields exactly openid and
        // email, while an empty Scope keeps the defaults.
        if (Scope?.Any() is true)
        {
            options.Scope.Clear();
            foreach (var scope in Scope)
            {
                options.Scope.Add(scope);
            }
        }

        return options;
    }
}
