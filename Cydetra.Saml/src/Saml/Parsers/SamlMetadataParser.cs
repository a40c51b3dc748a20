/*
 * Turns an identity provider's SAML metadata XML into an IdpOptions instance. Parse first hands
 * the raw string to the injected signature validator. It then reparses the string with every
 * namespace stripped, so later lookups can use bare local names, and narrows an EntitiesDescriptor
 * wrapper to its one EntityDescriptor. Only IDPSSODescriptor elements that advertise SAML 2.0 are
 * kept, and endpoints and certificates are read from those. ValidateParsedMetadata runs last so
 * all missing required values are reported together, and the protected virtual methods let a
 * subclass change namespace handling and endpoint choice.
 */
#pragma warning disable 1591

using Microsoft.IdentityModel.Logging;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Cydetra.Saml.Parsers;

public class SamlMetadataParser : ISamlMetadataParser
{
    /// <summary>
    /// Supplied through the constructor and awaited at the start of every Parse call, so anything
    /// it throws stops Parse before options are filled.
    /// </summary>
    private readonly ISamlMetadataSignatureValidator samlMetadataSignatureValidator;

    public SamlMetadataParser(ISamlMetadataSignatureValidator samlMetadataSignatureValidator) => this.samlMetadataSignatureValidator = samlMetadataSignatureValidator;

    public async Task<IdpOptions> Parse(string metadataXml, bool requireValidMetadataSignature)
    {
        var options = new IdpOptions();

        LogHelper.LogInformation("Parsing SAML metadata");

        // Works on the raw string, before this class parses it, so a rejected document never
        // reaches the lookups below.
        await samlMetadataSignatureValidator.Validate(metadataXml, requireValidMetadataSignature);

        var metadataDocument = ParseMetadataDocument(metadataXml);

        // If an EntitiesDescriptor is provided, use its single EntityDescriptor
        if (metadataDocument.Name == "EntitiesDescriptor")
        {
            // Descendants searches the whole subtree, so nested EntityDescriptors count too;
            // exactly one is accepted, and zero or several throw.
            var entityDescriptors = metadataDocument.Descendants("EntityDescriptor").ToList();

            if (entityDescriptors.Count == 0)
            {
                throw new SamlNotSupportedException("Metadata document does not contain an EntityDescriptor");
            }

            if (entityDescriptors.Count > 1)
            {
                throw new SamlNotSupportedException("Multiple EntityDescriptors are not supported");
            }

            metadataDocument = entityDescriptors.First();
        }

        // Materialized once so the four lookups below share the same filtered descriptor list.
        var idpSsoDescriptors = GetIdpSsoDescriptors(metadataDocument).ToList();

        options.EntityId = GetEntityId(metadataDocument);
        options.SingleSignOnEndpoint = GetServiceEndpoint(idpSsoDescriptors, "SingleSignOnService");
        options.SingleLogoutEndpoint = GetServiceEndpoint(idpSsoDescriptors, "SingleLogoutService");
        options.ArtifactResolutionEndpoint = GetServiceEndpoint(idpSsoDescriptors, "ArtifactResolutionService");
        // Encryption keys are left out; keys marked for signing and keys with no use attribute are
        // both kept.
        options.SigningCertificates = GetX509Certificates(idpSsoDescriptors, "signing").ToList();

        // Only EntityId, the sign-on endpoint and at least one signing certificate are required;
        // the logout and artifact endpoints may stay null.
        ValidateParsedMetadata(options);

        return options;
    }

    protected virtual XElement ParseMetadataDocument(string metadataXml) =>

        // Remove namespaces, to make parsing easier
        RemoveAllNamespaces(XElement.Parse(metadataXml));

    /// <summary>
    /// Rewrites the element in place and returns the same instance. Each element is renamed to its
    /// local name, xmlns declarations are dropped and the remaining attributes are recreated under
    /// their local names, so a prefixed md:EntityDescriptor becomes EntityDescriptor.
    /// </summary>
    protected virtual XElement RemoveAllNamespaces(XElement document)
    {
        foreach (var xElement in document.DescendantsAndSelf())
        {
            // Strip the namespace from the element name
            xElement.Name = xElement.Name.LocalName;

            xElement.ReplaceAttributes(xElement.Attributes()
                .Where(xa => !xa.IsNamespaceDeclaration)
                .Select(xAttribute => new XAttribute(xAttribute.Name.LocalName, xAttribute.Value)));
        }

        return document;
    }

    private string GetEntityId(XElement metadataDocument) => metadataDocument.Attribute("entityID")?.Value;

    private IEnumerable<XElement> GetIdpSsoDescriptors(XElement metadataDocument)
    {
        var idpSsoDescriptors = metadataDocument.Descendants("IDPSSODescriptor").ToList();
        if (idpSsoDescriptors is null || !idpSsoDescriptors.Any())
        {
            throw LogHelper.LogException<SamlXmlParsingException>("No IDPSSODescriptor elements were found in the metadata document");
        }

        // Contains does a substring match, so a space-separated list naming several protocols
        // passes as long as the SAML 2.0 URN is in it; descriptors without the attribute are
        // dropped.
        idpSsoDescriptors = idpSsoDescriptors
            .Where(x => x.Attribute("protocolSupportEnumeration")?.Value.Contains("urn:oasis:names:tc:SAML:2.0:protocol") ?? false)
            .ToList();
        if (idpSsoDescriptors is null || !idpSsoDescriptors.Any())
        {
            throw LogHelper.LogException<SamlXmlParsingException>("IDPSSODescriptor must include a ProtocolSupportEnumeration value of urn:oasis:names:tc:SAML:2.0:protocol");
        }

        return idpSsoDescriptors;
    }

    private IEnumerable<X509Certificate2> GetX509Certificates(IEnumerable<XElement> idpSsoDescriptors, string use)
    {
        // Keys whose use equals the requested value come first in the list, followed by keys that
        // declare no use; with use "signing", a KeyDescriptor marked encryption contributes
        // nothing.
        var certs = idpSsoDescriptors.Descendants("KeyDescriptor")
            .Where(x => x.Attribute("use")?.Value == use)
            ?.Descendants("X509Certificate")
            .ToList();
        certs.AddRange(idpSsoDescriptors.Descendants("KeyDescriptor")
            .Where(x => x.Attribute("use")?.Value == null)
            ?.Descendants("X509Certificate"));

        // Each certificate's text is base64-decoded, and Convert.FromBase64String throws
        // FormatException on malformed text. The projection is lazy, so decoding happens when
        // Parse calls ToList.
        return certs.Select(x => new X509Certificate2(Convert.FromBase64String(x.Value)));
    }

    /// <summary>
    /// Picks one endpoint across all descriptors. An isDefault="true" entry wins; otherwise the
    /// first entry in document order is taken from HTTP-POST, then HTTP-Redirect, then
    /// HTTP-Artifact, then SOAP. For example, a Redirect entry followed by a POST entry, neither
    /// default, yields the POST one. Returns null when nothing matches.
    /// </summary>
    protected virtual SamlEndpoint GetServiceEndpoint(IEnumerable<XElement> idpSsoDescriptors, string serviceElementName)
    {
        XElement idpEndpoint = null;
        SamlEndpoint endpoint = null;
        var bindingType = SamlBindingTypes.HttpPost;

        var endpoints = idpSsoDescriptors.Descendants(serviceElementName).ToList();

        // If there's a default endpoint, use that
        if (endpoints.Any(x => x.Attribute("isDefault")?.Value == "true"))
        {
            idpEndpoint = endpoints.First(x => x.Attribute("isDefault")?.Value == "true");
            // A default endpoint's Binding goes through GetBindingType, which throws
            // ArgumentException when the binding is missing or is not one of the four known
            // values.
            bindingType = GetBindingType(idpEndpoint?.Attribute("Binding")?.Value);
        }

        // Else, use HTTP-POST if available
        else if (endpoints.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"))
        {
            idpEndpoint = endpoints.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST");
            bindingType = SamlBindingTypes.HttpPost;
        }

        // Else, use HTTP-Redirect if available
        else if (endpoints.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"))
        {
            idpEndpoint = endpoints.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect");
            bindingType = SamlBindingTypes.HttpRedirect;
        }

        // Else, use Artifact if available
        else if (endpoints.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact"))
        {
            idpEndpoint = endpoints.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact");
            bindingType = SamlBindingTypes.HttpArtifact;
        }

        // Else, use Soap if available
        else if (endpoints.Any(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:SOAP"))
        {
            idpEndpoint = endpoints.First(x => x.Attribute("Binding")?.Value == "urn:oasis:names:tc:SAML:2.0:bindings:SOAP");
            bindingType = SamlBindingTypes.Soap;
        }

        if (idpEndpoint is not null)
        {
            // Location is passed on as read, including null when the attribute is absent.
            endpoint = new SamlEndpoint(idpEndpoint.Attribute("Location")?.Value, bindingType);
        }

        return endpoint;
    }

    private void ValidateParsedMetadata(IdpOptions options)
    {
        // Failures are collected rather than thrown one at a time, so a single AggregateException
        // lists every missing value.
        var exceptions = new List<Exception>();

        if (string.IsNullOrEmpty(options.EntityId))
        {
            exceptions.Add(new SamlXmlParsingException("Unable to parse a value for EntityId from the metadata document"));
        }

        if (options.SingleSignOnEndpoint is null)
        {
            exceptions.Add(new SamlXmlParsingException("Unable to parse a value for SingleSignOnEndpoint from the metadata document"));
        }

        if (!options.SigningCertificates.Any())
        {
            exceptions.Add(new SamlXmlParsingException("Unable to parse a value for SigningCertificates from the metadata document"));
        }

        if (exceptions.Any())
        {
            throw LogHelper.LogExceptionMessage(new AggregateException("One or more values could not be parsed from the metadata document. See inner exceptions for details.", exceptions));
        }
    }

    /// <summary>
    /// Maps the four SAML 2.0 binding URNs to enum values; anything else, including null, throws.
    /// </summary>
    internal SamlBindingTypes GetBindingType(string elementBindingType) =>
        elementBindingType switch
        {
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" => SamlBindingTypes.HttpRedirect,
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" => SamlBindingTypes.HttpPost,
            "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact" => SamlBindingTypes.HttpArtifact,
            "urn:oasis:names:tc:SAML:2.0:bindings:SOAP" => SamlBindingTypes.Soap,
            _ => throw new ArgumentException($"Unsupported binding type '{elementBindingType}'"),
        };
}

#pragma warning restore 1591
