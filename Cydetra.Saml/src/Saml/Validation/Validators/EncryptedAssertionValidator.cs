/*
 * Decrypts a SAML response's EncryptedAssertion once the inner validator has passed. The decrypted
 * XML goes into AssertionXml, the field the token-parsing assertion validator reads. A response
 * without an encrypted assertion passes through unchanged, unless encrypted assertions are
 * required. Before decrypting, the code checks that the configured certificate exists and has a
 * private key, and that the element has the expected name and namespace.
 */
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators;

using System;

internal class EncryptedAssertionValidator : ValidatorDecorator
{
    private readonly SamlSpOptions options;
    private readonly ISamlDecryptionService decryptionService;

    public EncryptedAssertionValidator(ISamlDecryptionService decryptionService, SamlSpOptions options, IValidator validator)
        : base(validator)

    {
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var result = await base.Validate();
        if (result.IsError)
        {
            return result;
        }

        var message = result.ValidatedMessage;
        if (message.Message is not SamlResponse samlResponse)
        {
            throw new ValidatorException();
        }

        var encryptedAssertionElement = samlResponse.EncryptedAssertionXml;

        if (encryptedAssertionElement == null)
        {
            // When nothing is encrypted, the inner validator's result is returned as it is.
            return this.options.RequireEncryptedAssertions
                ? Invalid(message, "Invalid SAML Response", "SAMLResponse does not contain any encrypted assertions.")
                : result;
        }

        if (this.options.EncryptionCertificate == null)
        {
            return Invalid(message, "Invalid SAML Response", "Received encrypted assertion, but service provider is not configured with encryption certificate");
        }

        if (!this.options.EncryptionCertificate.HasPrivateKey)
        {
            return Invalid(message, "Invalid SAML Response", "Received encrypted assertion, but service provider is not configured with private key to decrypt");
        }

        // Both the local name and the SAML assertion namespace must match. A failure in either
        // gives the same error.
        if (encryptedAssertionElement.LocalName != "EncryptedAssertion" ||
            encryptedAssertionElement.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion")
        {
            return Invalid(message, "Invalid SAML Response", "Encrypted assertion element has incorrect name or namespace");
        }

        try
        {
            // The RSA key is disposed when the try block ends, after decryption completes. Only
            // SamlDecryptionException is turned into an Invalid result; other exceptions
            // propagate.
            using var decryptionKey = this.options.EncryptionCertificate.GetRSAPrivateKey()!;
            samlResponse.AssertionXml = await this.decryptionService.DecryptXml(encryptedAssertionElement,
                decryptionKey
            );
        }
        catch (SamlDecryptionException ex)
        {
            return Invalid(message, "Invalid SAML Response", ex.ToString());
        }

        // This assigns the same response object back, now with AssertionXml set.
        message.Message = samlResponse;

        return new SamlValidationResult(message);
    }
}
