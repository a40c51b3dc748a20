using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;

using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;

using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.TokenHandling;

/// <summary>
///     Represents a class that provides methods for validating and processing SAML 2.0 tokens.
///     Inherits from Saml2SecurityTokenHandler.
/// </summary>
internal class SamlSecurityTokenHandler : Saml2SecurityTokenHandler
{
    /// <summary>
    /// The serializer is replaced so that the encrypted ID and AuthnContext overrides in
    /// SamlSerializer are used for every token this handler reads.
    /// </summary>
    public SamlSecurityTokenHandler(
        ISamlDecryptionService decryptionService,
        SamlSpOptions options,
        X509Certificate2? encryptionCertificate = null)
    {
        // overriding the default serializer, just so we can implement
        // custom token validation logic and override decryption logic
        Serializer = new SamlSerializer( decryptionService, options, encryptionCertificate );
    }

    /// <summary>
    /// Calls the base CreateClaimsIdentity method.
    /// </summary>
    /// <param name="samlToken">The SAML token.</param>
    /// <param name="issuer">The issuer.</param>
    /// <param name="validationParameters">The validation parameters.</param>
    /// <returns>Claims Identity</returns>
    public ClaimsIdentity CreateClaimsIdentity(Saml2SecurityToken samlToken, string issuer,
        TokenValidationParameters validationParameters)
    {
        // This is public so callers outside the base class can build an identity from an already
        // read token.
        return base.CreateClaimsIdentity( samlToken, issuer, validationParameters );
    }

    protected override void ProcessAuthenticationStatement(
        Saml2AuthenticationStatement statement,
        ClaimsIdentity identity,
        string issuer)
    {
        // Because we are overriding Serializer.ReadStatement(),
        // we can't catch the following exception there, so we have to do if here.
        if (statement.AuthenticationContext != null)
        {
            // The declaration reference is cleared before the base call, so the base never
            // processes it and no claim is built from it.
            statement.AuthenticationContext.DeclarationReference = null;
        }

        base.ProcessAuthenticationStatement( statement, identity, issuer );
    }
}
