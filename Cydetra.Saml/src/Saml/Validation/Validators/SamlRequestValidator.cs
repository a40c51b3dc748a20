/*
 * Innermost validator of the chain. It performs no checks and wraps the request parameters,
 * binding type, URLs, issuer and subject into a new ValidatedSamlMessage, which the decorators
 * then examine and fill in. Only the constructor arguments are guarded against null.
 */
using System;
using System.Collections.Specialized;
using System.Security.Claims;
using System.Threading.Tasks;
using Cydetra.Saml.Models;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class SamlRequestValidator : IValidator
{
    private readonly NameValueCollection parameters;
    private readonly string bindingType;
    private readonly string rawUrl;
    private readonly string rootUrl;
    private readonly string issuerUri;
    private readonly ClaimsPrincipal subject;

    /// <summary>
    /// Runs the five-argument constructor first, then also requires rootUrl. With the other
    /// constructor, RootUrl stays null.
    /// </summary>
    public SamlRequestValidator(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri, ClaimsPrincipal subject = null) :
        this(parameters, bindingType, rawUrl, issuerUri, subject)
    {
        this.rootUrl = rootUrl
                       ?? throw new ArgumentNullException(nameof(rootUrl));
    }

    public SamlRequestValidator(NameValueCollection parameters, string bindingType, string rawUrl, string issuerUri, ClaimsPrincipal subject = null)
    {
        this.parameters = parameters
                          ?? throw new ArgumentNullException(nameof(parameters));
        this.bindingType = bindingType
                           ?? throw new ArgumentNullException(nameof(bindingType));
        this.rawUrl = rawUrl
                      ?? throw new ArgumentNullException(nameof(rawUrl));
        this.issuerUri = issuerUri
                         ?? throw new ArgumentNullException(nameof(issuerUri));
        // The subject is optional and is stored even when null.
        this.subject = subject;
    }
    /// <summary>
    /// Each call builds a fresh message, so state written by decorators during one run does not
    /// carry into the next.
    /// </summary>
    public Task<SamlValidationResult> Validate()
    {
        return Task.FromResult(new SamlValidationResult(
            new ValidatedSamlMessage
            {
                Raw = parameters,
                BindingType = bindingType,
                RawUrl = rawUrl,
                EntityId = issuerUri,
                RootUrl = rootUrl,
                Subject = subject
            }));
    }
}
