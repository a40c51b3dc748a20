/*
 * A nullable copy of the RemoteAuthenticationOptions settings, layered over
 * AuthenticationSchemeOptionsLite. The constructor copies from a live options object, and
 * ToOptions writes the values back onto an existing one.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

public class RemoteAuthenticationOptionsLite : AuthenticationSchemeOptionsLite
{
    public RemoteAuthenticationOptionsLite()
    {
    }

    public RemoteAuthenticationOptionsLite(RemoteAuthenticationOptions options) : base(options)
    {
        CallbackPath = options.CallbackPath;
        SignInScheme = options.SignInScheme;
        SaveTokens = options.SaveTokens;
        RemoteAuthenticationTimeout = options.RemoteAuthenticationTimeout;
        BackchannelTimeout = options.BackchannelTimeout;
        AccessDeniedPath = options.AccessDeniedPath;
        ReturnUrlParameter = options.ReturnUrlParameter;
    }

    public PathString? CallbackPath { get; set; }

    public string? SignInScheme { get; set; }

    public bool? SaveTokens { get; set; }

    public TimeSpan? RemoteAuthenticationTimeout { get; set; }

    public PathString? AccessDeniedPath { get; set; }

    public TimeSpan? BackchannelTimeout { get; set; }

    public string? ReturnUrlParameter { get; set; }

    /// <summary>
    /// ToOptions writes onto the caller's instance and does not build one. That lets a subclass
    /// create its concrete options type and fill the shared part here. A null target is ignored.
    /// </summary>
    public void ToOptions(RemoteAuthenticationOptions options)
    {
        if (options is null)
        {
            return;
        }

        base.ToOptions(options);

        // Each ?? leaves the target's current value in place when this property is null. Example:
        // a null CallbackPath applied to a fresh OpenIdConnectOptions keeps its default
        // /signin-oidc.
        options.CallbackPath = CallbackPath ?? options.CallbackPath;
        options.SignInScheme = SignInScheme ?? options.SignInScheme;
        options.SaveTokens = SaveTokens ?? options.SaveTokens;
        options.RemoteAuthenticationTimeout = RemoteAuthenticationTimeout ?? options.RemoteAuthenticationTimeout;
        options.BackchannelTimeout = BackchannelTimeout ?? options.BackchannelTimeout;
        options.AccessDeniedPath = AccessDeniedPath ?? options.AccessDeniedPath;
        options.ReturnUrlParameter = ReturnUrlParameter ?? options.ReturnUrlParameter;
    }
}
