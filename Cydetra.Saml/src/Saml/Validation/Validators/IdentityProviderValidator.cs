/*
 * Checks that a parsed SAML message was issued by the configured identity provider and, for logout
 * requests, works out where the reply should go. Validate first awaits base.Validate() and returns
 * any error from it unchanged. It then sorts the message into request, response or artifact
 * resolve to pick the error wording, and rejects any other kind. When the issuer Id matches,
 * identityProvider is attached to the shared ValidatedSamlMessage. For a LogoutRequest, the single
 * logout endpoint from endpointService is also stored as ResponseDestination.
 */
using System;
using System.Threading.Tasks;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class IdentityProviderValidator : ValidatorDecorator
{
    private readonly IdentityProvider identityProvider;
    /// <summary>
    /// Stays null when the two-argument constructor is used. Logout requests then fail with "Unable
    /// to determine correct SLO endpoint", because the null-conditional call below yields null.
    /// </summary>
    private readonly ISamlEndpointService endpointService;

    public IdentityProviderValidator(IdentityProvider identityProvider, IValidator validator)
        : base(validator)
    {
        this.identityProvider = identityProvider
                                ?? throw new ArgumentNullException(nameof(identityProvider));
    }

    public IdentityProviderValidator(IdentityProvider identityProvider, ISamlEndpointService endpointService, IValidator validator)
        : base(validator)
    {
        this.identityProvider = identityProvider
                                ?? throw new ArgumentNullException(nameof(identityProvider));
        this.endpointService = endpointService
                               ?? throw new ArgumentNullException(nameof(endpointService));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var validatedXmlMessage = validation.ValidatedMessage;

        string samlPrefix;
        string invalidMessageUserMessage;
        switch (validatedXmlMessage.Message)
        {
            case SamlRequest _:
                samlPrefix = "SAMLRequest";
                invalidMessageUserMessage = "Invalid SAML Request";
                break;

            case SamlResponse _:
                samlPrefix = "SAMLResponse";
                invalidMessageUserMessage = "Invalid SAML Response";
                break;

            case SamlArtifactResolutionRequest _:
                samlPrefix = "ArtifactResolve";
                invalidMessageUserMessage = "Invalid SAML ArtifactResolve Request";
                break;

            default:
                return Invalid(validatedXmlMessage, "Unsupported SAML Request",
                    "Unable to verify SAML message IdentityProvider");
        }

        // This is an exact string comparison with the configured EntityId, so any difference in
        // case or extra characters makes the message invalid. The log detail shows both values.
        if (validatedXmlMessage.Message.Issuer.Id != identityProvider.EntityId)
        {
            return Invalid(validatedXmlMessage, invalidMessageUserMessage, $"Invalid {samlPrefix} issuer",
                $"Received message issuer: '{validatedXmlMessage.Message.Issuer.Id}'. Expected: '{identityProvider.EntityId}'");
        }

        // Assigned before the logout branch, so even an Invalid result for a missing SLO endpoint
        // still carries the matched provider.
        validatedXmlMessage.IdentityProvider = identityProvider;

        if (validatedXmlMessage.Message.Type == SamlMessageType.LogoutRequest)
        {
            try
            {
                var endpoint = endpointService?.GetSloEndpoint(identityProvider.SingleLogoutService);
                if (endpoint == null)
                {
                    return Invalid(validatedXmlMessage,
                        "Invalid Identity Provider",
                        "Unable to determine correct SLO endpoint");
                }

                validatedXmlMessage.ResponseDestination = endpoint;
            }
            catch (ArgumentException ex)
            {
                return Invalid(validatedXmlMessage,
                    "Invalid Identity Provider",
                    ex.Message);
            }
        }
        
        return new SamlValidationResult(validatedXmlMessage);
    }
}
