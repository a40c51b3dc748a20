/*
 * Checks that a SAML message's Destination matches the endpoint this service provider expects for
 * that kind of message. The message's runtime type picks the name and error text used in results,
 * and its Type string picks which endpoint to compare against. Endpoints are resolved from the
 * options for the current HTTP context. Results come back as already-completed tasks because the
 * work is synchronous.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

public class SamlSpMessageDestinationValidator : ISamlMessageDestinationValidator
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly SamlSpOptions options;

    public SamlSpMessageDestinationValidator(IHttpContextAccessor httpContextAccessor, SamlSpOptions options)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public Task<SamlValidationResult> Validate(ValidatedSamlMessage message)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        string messageName;
        string errorMessage;
        // Only requests, responses and artifact resolution requests are supported. Any other
        // message type is rejected before its Destination is examined.
        switch (message.Message)
        {
            case SamlRequest _:
                messageName = "SAMLRequest";
                errorMessage = "Invalid SAML Request";
                break;
            case SamlResponse _:
                messageName = "SAMLResponse";
                errorMessage = "Invalid SAML Response";
                break;
            case SamlArtifactResolutionRequest _:
                messageName = "ArtifactResolve";
                errorMessage = "Invalid SAML ArtifactResolve Request";
                break;
            default:
                return Task.FromResult(Invalid(message, "Unsupported SAML Request",
                    "Invalid message type", null));
        }

        // When RequireSamlMessageDestination is off, a missing Destination is accepted, but a
        // Destination that is present is still compared below.
        if (!options.RequireSamlMessageDestination && message.Message.Destination == null)
        {
            return Task.FromResult(new SamlValidationResult(message));
        }

        if (message.Message.Destination == null)
        {
            return Task.FromResult(Invalid(message, errorMessage,
                $"{messageName} is missing Destination", null));
        }

        string expectedDestination = null;
        // A Type outside these four leaves expectedDestination null, so there is no endpoint for
        // the received value to match.
        switch (message.Message.Type)
        {
            case "Response":
                expectedDestination = this.options.GetSamlSpAcsEndpoint(this.httpContextAccessor.HttpContext);
                break;
            case "LogoutResponse":
            case "LogoutRequest":
                expectedDestination = this.options.GetSamlSloEndpoint(this.httpContextAccessor.HttpContext);
                break;
            case "ArtifactResolve":
                expectedDestination = this.options.GetSamlArsEndpoint(this.httpContextAccessor.HttpContext);
                break;
        }

        // Ordinal comparison of the original string applies no normalisation, so a trailing slash
        // or a difference in letter case makes the destination fail. The debug details carry both
        // the received and the expected value.
        if (!string.Equals(message.Message.Destination.OriginalString, expectedDestination, StringComparison.Ordinal))
        {
            return Task.FromResult(Invalid(message, errorMessage,
                $"{messageName} has invalid Destination",
                $"Received message destination: '{message.Message.Destination.OriginalString}'. Expected: '{expectedDestination}'"));
        }

        return Task.FromResult(new SamlValidationResult(message));
    }

    /// <summary>
    /// Builds an error result that still carries the message, so callers can log what was received.
    /// </summary>
    internal SamlValidationResult Invalid(ValidatedSamlMessage request, string error, string errorDescription = null,
        string debugDetails = null)
    {
        return new SamlValidationResult(request, error, errorDescription, debugDetails);
    }
}
