/*
 * Builds the SAML host's user-interaction settings from the IdentityServer options handed to the
 * constructor, copying the login, logout and error URLs and their parameter names into a read-only
 * SamlHostUserInteractionOptions.
 */
using Duende.IdentityServer.Configuration;
using Cydetra.Saml.Configuration;
using System;
using System.Linq;

namespace Cydetra.Saml.DuendeIdentityServer.Configuration;

/// <summary>
/// SAML options from identity server
/// </summary>
public class SamlHostOptions
{
    /// <summary>
    /// ctor
    /// </summary>
    public SamlHostOptions(IdentityServerOptions identityServerOptions)
    {
        if (identityServerOptions == null)
        {
            throw new ArgumentNullException(nameof(identityServerOptions));
        }

        // Rejected up front: without this check, the null-conditional reads below would quietly
        // produce an object whose URLs are all null.
        if (identityServerOptions.UserInteraction == null)
        {
            throw new ArgumentNullException(nameof(UserInteraction));
        }

        // Values are read once here, so later changes to the IdentityServer options do not show up
        // in this object.
        UserInteraction = new SamlHostUserInteractionOptions
        {
            LoginUrl = identityServerOptions.UserInteraction?.LoginUrl,
            LoginReturnUrlParameter = identityServerOptions.UserInteraction?.LoginReturnUrlParameter,
            LogoutUrl = identityServerOptions.UserInteraction?.LogoutUrl,
            LogoutIdParameter = identityServerOptions.UserInteraction?.LogoutIdParameter,
            ErrorUrl = identityServerOptions.UserInteraction?.ErrorUrl,
            ErrorIdParameter = identityServerOptions.UserInteraction?.ErrorIdParameter,
        };
    }

    /// <summary>
    /// Override default UserInteraction options
    /// </summary>
    public SamlHostUserInteractionOptions UserInteraction { get; }
}
