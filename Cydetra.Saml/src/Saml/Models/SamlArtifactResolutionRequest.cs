using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Cydetra.Saml.Models;

/// <summary>
/// Represents a SAML 2.0 Artifact Resolution Request.
/// </summary>
public class SamlArtifactResolutionRequest : SamlMessage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SamlArtifactResolutionRequest"/> class.
    /// </summary>
    public SamlArtifactResolutionRequest()
    {
        // The underscore keeps the ID valid as an XML ID even when the GUID starts with a digit;
        // the result is "_" plus 32 lowercase hex digits, 33 characters in all.
        Id = new Saml2Id($"_{Guid.NewGuid():N}");
        Version = "2.0";
        Type = "ArtifactResolve";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SamlArtifactResolutionRequest"/> class
    /// </summary>
    /// <param name="request">Xml value to construct the request from</param>
    /// <exception cref="InvalidOperationException">Thrown if the ID, destination URI value or AuthnRequest URI is invalid</exception>
    /// <exception cref="ArgumentNullException">Thrown if the request argument is null</exception>
    public SamlArtifactResolutionRequest(string request)
        : this(LoadXElement(request))
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SamlArtifactResolutionRequest"/> class.
    /// </summary>
    /// <param name="xml">The xml.</param>
    /// <exception cref="ArgumentNullException">Thrown if the XML element is not provided</exception>
    /// <exception cref="SamlXmlParsingException">Thrown if the xml envelope namespace is invalid</exception>
    /// <exception cref="SamlNotSupportedException">Thrown if the Version of the artifact resolution request is non-null and not equal to 2.0</exception>
    /// <exception cref="InvalidOperationException">Thrown if the ID value is null</exception>
    public SamlArtifactResolutionRequest(XElement xml)
    {
        if (xml == null)
        {
            throw new ArgumentNullException(nameof(xml));
        }

        // Only a SOAP 1.1 envelope is accepted as the root, while ArtifactResolve is then found at
        // any depth by local name, so its namespace is not checked.
        if (xml.Name.Namespace != (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/")
        {
            throw new SamlXmlParsingException("Invalid Soap envelop namespace");
        }

        var resolveElement = xml.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResolve");
        if (resolveElement == null)
        {
            throw new SamlXmlParsingException("ArtifactResolve not found in SOAP message");
        }

        // A missing Version attribute leaves Version null, which fails the check below like any
        // value other than "2.0".
        Version = resolveElement.Attribute("Version")?.Value;

        if (Version != "2.0")
        {
            throw new SamlNotSupportedException($"Unsupported SAML Version '{Version}'");
        }

        Type = resolveElement.Name.LocalName;
        var id = resolveElement.Attribute("ID")?.Value;
        if (id == null)
        {
            // A request without an ID is rejected before any other field is read.
            throw new InvalidOperationException();
        }

        Id = new Saml2Id(id);

        IssueInstant = resolveElement.Attribute("IssueInstant")?.Value;

        var destination = resolveElement.Attribute("Destination")?.Value;
        // Destination is optional and skipped when blank; a non-blank value must parse as an
        // absolute URI or the Uri constructor throws.
        if (!string.IsNullOrWhiteSpace(destination))
        {
            Destination = new Uri(destination);
        }

        // Issuer and Artifact are looked up among direct children only, unlike ArtifactResolve
        // itself; Artifact stays null when absent.
        var issuer = resolveElement.Elements().FirstOrDefault(x => x.Name.LocalName == "Issuer")?.Value;
        if (!string.IsNullOrWhiteSpace(issuer))
        {
            Issuer = new EntityId(issuer);
        }

        Artifact = resolveElement.Elements().FirstOrDefault(x => x.Name.LocalName == "Artifact")?.Value;
        // Serialized without indentation so that no whitespace is added to the stored text.
        ArtifactRequestXml = resolveElement.ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>
    /// Serializes this message to an XML element.
    /// </summary>
    /// <returns>XmlElement.</returns>
    /// <exception cref="NotSupportedException">Thrown if a SAML node cannot be registered</exception>
    public override XmlElement ToXml()
    {
        var xmlRequest = ToXElement();

        // Artifact goes after the common request content built by ToXElement and is left out when
        // null.
        xmlRequest.AddElementIfNotNull(SamlConstants.NameSpaces.Protocol + "Artifact", Artifact);

        // Loading through a reader converts the XElement tree into the XmlElement form this method
        // returns.
        var xmlDocument = XmlExtensions.Create();
        using var reader = xmlRequest.CreateReader();
        xmlDocument.Load(reader);

        return xmlDocument.DocumentElement;
    }

    /// <summary>
    /// Gets or sets the artifact.
    /// </summary>
    public string Artifact { get; set; }

    /// <summary>
    /// Gets or sets the request that the artifact resolution originated from.
    /// </summary>
    public string ArtifactRequestXml { get; set; }
}
