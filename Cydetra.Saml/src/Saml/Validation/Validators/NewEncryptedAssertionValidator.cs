/*
 * Checks an encrypted assertion's presence and shape against the validation context without
 * decrypting it, adding errors instead of throwing. A missing EncryptedAssertion element is only
 * an error when encrypted assertions are required. A missing certificate or private key adds one
 * error and ends the checks. Name and namespace are checked separately, so both errors can be
 * reported for one element.
 */
using System;

using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;

using Task = System.Threading.Tasks.Task;

namespace Cydetra.Saml.Validation.Validators;

internal class NewEncryptedAssertionValidator : ISamlMessageValidator
{
    private readonly ISamlDecryptionService samlDecryptionService;

    public NewEncryptedAssertionValidator(
        ISamlDecryptionService samlDecryptionService)
    {
        this.samlDecryptionService = samlDecryptionService ?? throw new ArgumentNullException(
            nameof(samlDecryptionService));
    }

    public Task Validate(ISamlMessageValidationContext validationContext)
    {
        if (validationContext.SamlOptions is not SamlSpOptions options)
        {
            throw new ArgumentException("SAML Options not of Type " + nameof(SamlSpOptions));
        }

        if (validationContext.SamlMessage is not SamlResponse response)
        {
            throw new ArgumentException("SAML Message is not " + nameof(SamlResponse));
        }

        if (response.EncryptedAssertionXml == null)
        {
            if (options.RequireEncryptedAssertions)
            {
                var error =
                    new EncryptedAssertionsRequired(typeof(NewEncryptedAssertionValidator),
                        validationContext.EntityId);
                validationContext.AddError(error);
            }

            return Task.CompletedTask;
        }

        // Later checks need a certificate with a private key, so each of these failures returns
        // straight after its error.
        if (options.EncryptionCertificate == null)
        {
            var error = new EncryptedAssertionsMissingCertificate(
                typeof(NewEncryptedAssertionValidator), validationContext.EntityId);
            validationContext.AddError(error);
            return Task.CompletedTask;
        }

        if (!options.EncryptionCertificate.HasPrivateKey)
        {
            var error = new EncryptionCertificatePrivateKey(
                typeof(NewEncryptedAssertionValidator), validationContext.EntityId);
            validationContext.AddError(error);
            return Task.CompletedTask;
        }

        // No return follows this check, so a wrong namespace is also reported for the same
        // element.
        if (response.EncryptedAssertionXml.LocalName != "EncryptedAssertion")
        {
            var error = new EncryptedAssertionIncorrectName(
                typeof(NewEncryptedAssertionValidator), validationContext.EntityId,
                response.EncryptedAssertionXml.LocalName);
            validationContext.AddError(error);
        }

        if (response.EncryptedAssertionXml.NamespaceURI != "urn:oasis:names:tc:SAML:2.0:assertion")
        {
            var error = new EncryptedAssertionIncorrectNamespace(
                typeof(NewEncryptedAssertionValidator), validationContext.EntityId,
                response.EncryptedAssertionXml.NamespaceURI);
            validationContext.AddError(error);
        }

        return Task.CompletedTask;
    }
}
