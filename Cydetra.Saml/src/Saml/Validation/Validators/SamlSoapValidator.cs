/*
 * Starts a validation chain for an artifact message delivered over SOAP by wrapping the raw XML in
 * a new ValidatedSamlMessage. The binding type is always Artifact.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Cydetra.Saml.Models;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class SamlSoapValidator : IValidator
{
    private readonly string soapXml;

    /// <summary>
    /// Validates soapXml through the other constructor first. Here rootUrl must be non-blank, while
    /// the one-argument form leaves it null.
    /// </summary>
    public SamlSoapValidator(string soapXml, string rootUrl) : this(soapXml)
    {
        if (string.IsNullOrWhiteSpace(rootUrl))
        {
            throw new ArgumentNullException(nameof(rootUrl));
        }

        this.rootUrl = rootUrl;
    }

    public SamlSoapValidator(string soapXml)
    {
        if (string.IsNullOrWhiteSpace(soapXml))
        {
            throw new ArgumentNullException(nameof(soapXml));
        }

        this.soapXml = soapXml;
    }

    private readonly string rootUrl;

    public Task<SamlValidationResult> Validate()
    {
        return Task.FromResult(new SamlValidationResult(
            new ValidatedSamlMessage
            {
                RawSamlMessage = soapXml,
                BindingType = SamlBindingType.Artifact,
                RootUrl = rootUrl
            }));
    }
}
