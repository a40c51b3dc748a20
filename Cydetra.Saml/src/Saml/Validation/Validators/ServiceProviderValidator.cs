using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Validation.Validators;

/// <summary>
/// Decorator that runs the wrapped validator first, then checks that the message comes from a known
/// service provider and sets its settings and client on the message. An AuthnRequest also gets the
/// assertion consumer service it asked for, a LogoutRequest the service provider's logout endpoint.
/// </summary>
internal class ServiceProviderValidator : ValidatorDecorator
{
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly ISamlClientStore clientStore;
    private readonly ISamlEndpointService endpointService;

    public ServiceProviderValidator(IServiceProviderStore serviceProviderStore, ISamlClientStore clientStore, ISamlEndpointService endpointService, IValidator validator)
        : base(validator)
    {
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var message = validation.ValidatedMessage;
        // A null Message also ends here, with the missing-issuer error rather than a
        // NullReferenceException.
        var issuer = message.Message?.Issuer?.Id;
        if (string.IsNullOrWhiteSpace(issuer))
        {
            return Invalid(message, "Invalid SAML Request", "Message is missing issuer");
        }

        var serviceProvider = await this.serviceProviderStore.FindServiceProviderByEntityId(issuer);
        if (serviceProvider == null)
        {
            return Invalid(message, "Unknown Service Provider", $"Unknown service provider '{issuer}'");
        }

        // The service provider is set before any later check, so the error results below still
        // carry it.
        message.ServiceProvider = serviceProvider;
        // The client is looked up by the service provider's entity ID, so the two must match. A
        // missing client fails only an AuthnRequest.
        message.Client = await this.clientStore.FindClientById(serviceProvider.EntityId);

        // The assertion consumer service is chosen from the URL, binding and index that the
        // request asked for, among those the service provider registered.
        if (message.Message is SamlRequest { Type: "AuthnRequest" } authnRequest)
        {
            if (message.Client == null)
            {
                return Invalid(message, "Unknown Service Provider", $"No client is registered for service provider '{issuer}'");
            }

            try
            {
                message.ResponseDestination = this.endpointService.GetAcsEndpoint(
                    serviceProvider.AssertionConsumerServices,
                    authnRequest.AssertionConsumerServiceUrl,
                    authnRequest.ProtocolBinding,
                    authnRequest.AssertionConsumerServiceIndex);
            }
            catch (ArgumentException ex)
            {
                return Invalid(message, "Invalid Service Provider", ex.Message);
            }

            // The endpoint service can also return null without throwing, and that is an error
            // too.
            if (message.ResponseDestination == null)
            {
                return Invalid(message, "Invalid Service Provider", "Unable to determine the assertion consumer service");
            }
        }
        else if (message.Message.Type == SamlMessageType.LogoutRequest)
        {
            // A LogoutRequest gets the logout endpoint with no null check. Other message types get
            // no response destination.
            message.ResponseDestination = this.endpointService.GetSloEndpoint(serviceProvider.SingleLogoutServices);
        }

        return new SamlValidationResult(message);
    }
}
