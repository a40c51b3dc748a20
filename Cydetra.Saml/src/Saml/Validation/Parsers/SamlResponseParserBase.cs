/*
 * Parses decoded SAML response XML into a response object that carries the assertion, its Saml2
 * data and a claims identity. A subclass supplies CreateSamlResponse to build the response object.
 * The base then decrypts an encrypted assertion when no plain one is present, reads the assertion
 * through a token handler built from the same decryption service and options, and builds the
 * identity from the token. Missing assertions, a missing certificate or private key, a wrong
 * element name or namespace, SamlDecryptionException and token read failures all surface as
 * SamlValidationContextException.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.TokenHandling;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Validation.Parsers;
public abstract class SamlResponseParserBase<TMessage> : ISamlMessageParser<TMessage>
    where TMessage : SamlResponse
{
    protected SamlResponseParserBase(
    ISamlDecryptionService decryptionService,
    SamlSpOptions samlOptions)
    {
        this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        // The handler is given the same decryption service and options, plus the encryption
        // certificate.
        this.tokenHandler = new SamlSecurityTokenHandler(decryptionService, samlOptions, samlOptions.EncryptionCertificate);
    }

    readonly ISamlDecryptionService decryptionService;
    readonly SamlSpOptions samlOptions;
    readonly SamlSecurityTokenHandler tokenHandler;

    /// <summary>
    /// The blank-input check runs outside the async method, so the ArgumentNullException is thrown
    /// at call time rather than stored in the returned task.
    /// </summary>
    public Task<TMessage> Parse(string xmlString)
    {
        if(string.IsNullOrWhiteSpace(xmlString))
        {
            throw new ArgumentNullException(nameof(xmlString));
        }

        return ParseInternal(xmlString);
    }

    async Task<TMessage> ParseInternal(string xmlString)
    {
        // A plain assertion takes precedence. The encrypted branch runs only when AssertionXml is
        // null.
        TMessage samlResponse = CreateSamlResponse(xmlString);
        if(samlResponse.AssertionXml == null)
        {
            // The checks run in a fixed order: encrypted element present, certificate configured,
            // private key present, local name, then namespace. The first check that fails decides
            // the error.
            if (samlResponse.EncryptedAssertionXml == null)
            {
                throw new SamlValidationContextException("No Assertion or Encrypted Assertion found in SAML Response", "");
            }

            if (samlOptions.EncryptionCertificate == null)
            {
                throw new SamlValidationContextException("Encrypted Assertions are required but no certificate was found", "");
            }

            if (!samlOptions.EncryptionCertificate.HasPrivateKey)
            {
                throw new SamlValidationContextException("Encrypted Assertions are required but no certificate with private key was found", "");
            }

            if(samlResponse.EncryptedAssertionXml.LocalName != "EncryptedAssertion")
            {
                throw new SamlValidationContextException("Encrypted Assertion invalid LocalName", "expected: EncryptedAssertion Actual: " + samlResponse.EncryptedAssertionXml.LocalName);
            }

            if(samlResponse.EncryptedAssertionXml.NamespaceURI != Saml2Constants.Namespace)
            {
                throw new SamlValidationContextException("Encrypted Assertion invalid namespace", "Expected: urn:oasis:names:tc:SAML:2.0:assertion Actual: " + samlResponse.EncryptedAssertionXml.NamespaceURI);
            }

            try
            {
                // The key is disposed when the try block ends, after DecryptXml has finished with
                // it.
                using var decryptionKey = samlOptions.EncryptionCertificate.GetRSAPrivateKey();
                // The decrypted element replaces AssertionXml, so the steps below treat encrypted
                // and plain assertions the same way.
                samlResponse.AssertionXml = await this.decryptionService.DecryptXml(samlResponse.EncryptedAssertionXml, decryptionKey);
            }
            catch (SamlDecryptionException e)
            {
                // Only SamlDecryptionException is wrapped here; other exceptions from decryption
                // propagate unchanged.
                throw new SamlValidationContextException("Unable to decrypt Encrypted Assertion", "", e);
            }
        }

        Saml2SecurityToken token = null;
        try
        {
            // Any exception from ReadToken, including one from an override, is wrapped under one
            // title with an empty description.
            token = ReadToken(samlResponse) as Saml2SecurityToken;
        }
        catch (Exception e)
        {
            throw new SamlValidationContextException("Assertion Security token parsing failed", "", e);
        }

        // The identity is built with the token's own issuer and default TokenValidationParameters.
        samlResponse.Identity = tokenHandler.CreateClaimsIdentity(token, token.Issuer, new TokenValidationParameters());
        samlResponse.Assertion = token.Assertion;

        // The session index claim is added only when a claim type is configured, and only from the
        // first authentication statement if there is one and it carries a session index.
        if (!string.IsNullOrWhiteSpace(samlOptions.IdPSessionIndexClaimType))
        {
            var authStatement = samlResponse.Assertion.Statements.OfType<Saml2AuthenticationStatement>().FirstOrDefault();
            if (authStatement?.SessionIndex != null)
            {
                samlResponse.Identity.AddClaim(new System.Security.Claims.Claim(samlOptions.IdPSessionIndexClaimType, authStatement.SessionIndex));
            }
        }

        return samlResponse;
    }

    protected abstract TMessage CreateSamlResponse(string xmlString);

    /// <summary>
    /// Reads the token from the OuterXml of the assertion element, which has already been decrypted
    /// if needed. It is virtual, so a subclass can read tokens another way.
    /// </summary>
    protected virtual SecurityToken ReadToken(SamlResponse samlResponse)
        => tokenHandler.ReadToken(samlResponse.AssertionXml.OuterXml);
}
