/*
 * Holds the claims issuer and the six forward-scheme names of AuthenticationSchemeOptions as plain
 * settable strings, so they can be captured from one options object and written back onto another.
 * The copying constructor reads all seven values. ToOptions writes them back, but a null property
 * keeps the target's existing value, so a partly filled instance only overrides what it carries.
 */
using Microsoft.AspNetCore.Authentication;

namespace Cydetra.DynamicAuthenticationProviders.Serializers.Entities;

public class AuthenticationSchemeOptionsLite
{
    /// <summary>
    /// Leaves every property null, so calling ToOptions on an instance that was never filled
    /// changes nothing on the target.
    /// </summary>
    public AuthenticationSchemeOptionsLite()
    {
    }
    /// <summary>
    /// The source must not be null, since each assignment dereferences it.
    /// </summary>
    public AuthenticationSchemeOptionsLite(AuthenticationSchemeOptions options)
    {
        ClaimsIssuer = options.ClaimsIssuer;
        ForwardDefault = options.ForwardDefault;
        ForwardAuthenticate = options.ForwardAuthenticate;
        ForwardChallenge = options.ForwardChallenge;
        ForwardForbid = options.ForwardForbid;
        ForwardSignIn = options.ForwardSignIn;
        ForwardSignOut = options.ForwardSignOut;
    }

    public string ClaimsIssuer { get; set; }
    public string ForwardDefault { get; set; }
    public string ForwardAuthenticate { get; set; }
    public string ForwardChallenge { get; set; }
    public string ForwardForbid { get; set; }
    public string ForwardSignIn { get; set; }
    public string ForwardSignOut { get; set; }

    public void ToOptions(AuthenticationSchemeOptions options)
    {
        // A null target is ignored rather than rejected, so the call quietly does nothing.
        if (options is null)
        {
            return;
        }

        options.ClaimsIssuer = ClaimsIssuer ?? options.ClaimsIssuer;
        options.ForwardDefault = ForwardDefault ?? options.ForwardDefault;
        options.ForwardAuthenticate = ForwardAuthenticate ?? options.ForwardAuthenticate;
        options.ForwardChallenge = ForwardChallenge ?? options.ForwardChallenge;
        options.ForwardForbid = ForwardForbid ?? options.ForwardForbid;
        options.ForwardSignIn = ForwardSignIn ?? options.ForwardSignIn;
        options.ForwardSignOut = ForwardSignOut ?? options.ForwardSignOut;
    }
}
