/*
 * Checks the signature of a metadata document before it is parsed. It loads the string as an
 * XmlDocument, looks for an xmldsig Signature element directly under the root, and takes the first
 * X509Certificate inside that signature. It then passes the root element and that certificate to
 * the injected signature validation service. Each of three failures (no signature, no certificate,
 * or an invalid result) throws CryptographicException when a valid signature is required and
 * otherwise only logs a warning.
 */
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Logging;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Cydetra.Saml.Parsers;

/// <summary>
/// Validates that a SAML metadata document has a valid signature before it is parsed
/// This protects against the case where the metadata document is pulled down via HTTP by the application and tampered with
/// </summary>
public class SamlMetadataSignatureValidator : ISamlMetadataSignatureValidator
{
    private readonly ILogger<SamlMetadataSignatureValidator> logger;
    private readonly ISamlSignatureValidationService signatureValidationService;

    public SamlMetadataSignatureValidator(ISamlSignatureValidationService signatureValidationService, ILogger<SamlMetadataSignatureValidator> logger)
    {
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task Validate(string metadataXml, bool requireValidMetadataSignature)
    {
        var document = metadataXml.CreateFromString();
        if (document.DocumentElement == null)
        {
            throw new SamlXmlParsingException("Invalid metadata document. documentElement is null.");
        }

        var entityId = document.DocumentElement.GetAttribute("entityID");
        // The two-argument indexer matches only a direct child of the root with local name
        // Signature in the xmldsig namespace, so a signature nested deeper counts as absent.
        var signatureElement = document.DocumentElement["Signature", "http://www.w3.org/2000/09/xmldsig#"];
        if (signatureElement == null)
        {
            var signatureWarningMessage = $"No signature element could be found in the metadata document's parent node for entityID '{entityId}'.";
            if (requireValidMetadataSignature)
            {
                throw LogHelper.LogException<CryptographicException>(signatureWarningMessage);
            }

            logger.LogWarning(signatureWarningMessage);

            return;
        }

        var xmlElement = signatureElement.ToXElement();
        // Read only to make the warning and exception messages easier to trace.
        var signatureRef = xmlElement.Descendants().FirstOrDefault(x => x.Name.LocalName == "Reference")?.Attribute("URI")?.Value;
        var certificate = xmlElement.Descendants().FirstOrDefault(x => x.Name.LocalName == "X509Certificate");
        if (certificate == null)
        {
            var certificateWarningMessage = $"No signing certificate could be found in the metadata document for entityID '{entityId}', signature reference '{signatureRef}'.";
            if (requireValidMetadataSignature)
            {
                throw LogHelper.LogException<CryptographicException>(certificateWarningMessage);
            }

            logger.LogWarning(certificateWarningMessage);

            return;
        }

        // Built from the base64 text embedded in the signature itself; malformed text makes
        // Convert.FromBase64String throw FormatException whatever the flag says.
        var trustedCertificate = new X509Certificate2(Convert.FromBase64String(certificate.Value));

        // The whole root element is checked against this single certificate.
        var result = await signatureValidationService.ValidateXmlSignature(document.DocumentElement, new List<X509Certificate2>()
        {
            trustedCertificate,
        });

        if (!result.IsValid)
        {
            var verificationWarningMessage = $"The signature of the metadata document could not be verified: entityID '{entityId}', signature reference '{signatureRef}'.";
            if (requireValidMetadataSignature)
            {
                throw LogHelper.LogException<CryptographicException>(verificationWarningMessage);
            }

            // With the flag off, an invalid signature is logged and the method returns normally.
            logger.LogWarning(verificationWarningMessage);
        }
    }
}
