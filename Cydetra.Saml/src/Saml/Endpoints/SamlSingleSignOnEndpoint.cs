using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Endpoints.Results;
using Cydetra.Saml.Events;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// Single sign-on: validates an AuthnRequest (HTTP-Redirect or HTTP-POST), sends the browser to the
/// host's login page when the user must sign in, and answers with a SAML Response at the service
/// provider's assertion consumer service. The login page returns to this endpoint with the id of the
/// stored request. Failures end on the host's error page.
/// </summary>
public class SamlSingleSignOnEndpoint : ISamlEndpoint
{
    private const string EndpointName = "SAML SSO Endpoint";

    private readonly ISamlSingleSignOnRequestValidator validator;
    private readonly ISamlSingleSignOnInteractionGenerator interactionGenerator;
    private readonly ISamlSingleSignOnResponseGenerator responseGenerator;
    private readonly ISamlPersistedGrantService persistedGrantService;
    private readonly ISamlUserSessionService userSessionService;
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly ISamlErrorMessageStore errorMessageStore;
    private readonly ISamlEventService eventService;
    private readonly ISamlNameValueCollectionConverter nameValueCollectionConverter;
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly SamlHostUserInteractionOptions userInteraction;
    private readonly SamlIdpOptions options;
    private readonly ILogger<SamlSingleSignOnEndpoint> logger;

    public SamlSingleSignOnEndpoint(
        ISamlSingleSignOnRequestValidator validator,
        ISamlSingleSignOnInteractionGenerator interactionGenerator,
        ISamlSingleSignOnResponseGenerator responseGenerator,
        ISamlPersistedGrantService persistedGrantService,
        ISamlUserSessionService userSessionService,
        IServiceProviderStore serviceProviderStore,
        ISamlErrorMessageStore errorMessageStore,
        ISamlEventService eventService,
        ISamlNameValueCollectionConverter nameValueCollectionConverter,
        ISamlPathConfiguration pathConfiguration,
        SamlHostUserInteractionOptions userInteraction,
        SamlIdpOptions options,
        ILogger<SamlSingleSignOnEndpoint> logger)
    {
        this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
        this.interactionGenerator = interactionGenerator ?? throw new ArgumentNullException(nameof(interactionGenerator));
        this.responseGenerator = responseGenerator ?? throw new ArgumentNullException(nameof(responseGenerator));
        this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
        this.userSessionService = userSessionService ?? throw new ArgumentNullException(nameof(userSessionService));
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.errorMessageStore = errorMessageStore ?? throw new ArgumentNullException(nameof(errorMessageStore));
        this.eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        this.nameValueCollectionConverter = nameValueCollectionConverter ?? throw new ArgumentNullException(nameof(nameValueCollectionConverter));
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.userInteraction = userInteraction ?? throw new ArgumentNullException(nameof(userInteraction));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ISamlEndpointResult> Process(HttpContext context)
    {
        // Read returns null for an HTTP method it does not accept. That case gets a bare 405
        // rather than the host's error page.
        var received = await SamlEndpointRequest.Read(context, this.nameValueCollectionConverter);
        if (received == null)
        {
            return new SamlContentResult(StatusCodes.Status405MethodNotAllowed);
        }

        // The user is read before branching. On the return-from-login path the assertion is issued
        // for whoever is signed in now.
        var user = await this.userSessionService.GetUser();
        var requestId = received.Parameters.Get(this.options.UserInteraction.RequestIdParameter);
        // A missing SAMLRequest together with a stored request id means the login page has sent
        // the browser back. When both are present, SAMLRequest wins and the id is ignored.
        if (received.Parameters.Get("SAMLRequest") == null && !string.IsNullOrWhiteSpace(requestId))
        {
            return await this.ProcessReturnFromLogin(requestId, user);
        }

        if (received.Parameters.Get("SAMLRequest") == null)
        {
            // Neither a SAMLRequest nor a usable request id was sent, so there is nothing to
            // answer.
            return await this.Error(null, "Invalid SAML Request", "Missing SAMLRequest parameter");
        }

        var validation = await this.validator.Validate(received.Parameters, received.BindingType, received.RawUrl, user);
        if (validation.IsError)
        {
            // The validated message may be partial here. It is still passed so the failure event
            // can name the client or the message issuer.
            return await this.Error(validation.ValidatedMessage, validation.Error, validation.ErrorDescription);
        }

        // A new request has no stored copy yet, so there is nothing to remove after answering.
        return await this.Respond(validation.ValidatedMessage, null);
    }

    private async Task<ISamlEndpointResult> ProcessReturnFromLogin(string requestId, System.Security.Claims.ClaimsPrincipal user)
    {
        var request = await this.persistedGrantService.GetSignOnRequest(requestId);
        if (request == null)
        {
            // An unknown id and an expired entry look the same here.
            return await this.Error(null, "Invalid SAML Request", "The sign-on request is unknown or has expired");
        }

        // The stored request predates the login, so its subject is replaced with the user who has
        // just signed in.
        request.Subject = user;
        // The service provider is looked up again by client id. Whatever the stored request held
        // is overwritten.
        request.ServiceProvider = await this.serviceProviderStore.FindServiceProviderByEntityId(request.Client.ClientId);
        if (request.ServiceProvider == null)
        {
            return await this.Error(request, "Unknown Service Provider", $"Unknown service provider '{request.Client.ClientId}'");
        }

        return await this.Respond(request, requestId);
    }

    /// <summary>
    /// Sends the user to log in, or answers the request. storedRequestId is the key of a request that
    /// already waited for login.
    /// </summary>
    private async Task<ISamlEndpointResult> Respond(ValidatedSamlMessage request, string storedRequestId)
    {
        var interaction = await this.interactionGenerator.ProcessInteraction(request);
        if (interaction.IsLogin)
        {
            // The request is stored only on its first trip to the login page. A request coming
            // back from login keeps its id, so another login round reuses the same entry.
            storedRequestId ??= await this.persistedGrantService.StoreSignOnRequest(request);
            // Example: with SamlEndpoint "/saml" and RequestIdParameter "requestId", the return
            // URL becomes "/saml/sso?requestId=abc". It is then URL-encoded into the login URL's
            // return parameter.
            var returnUrl = QueryHelpers.AddQueryString(this.options.SamlEndpoint.EnsureTrailingSlash() + "sso", this.options.UserInteraction.RequestIdParameter, storedRequestId);
            this.logger.LogDebug("Redirecting to the login page");
            return new SamlRedirectResult(QueryHelpers.AddQueryString(this.userInteraction.LoginUrl, this.userInteraction.LoginReturnUrlParameter, returnUrl));
        }

        var issuer = this.pathConfiguration.IssuerUri;
        // Any binding other than Redirect or Artifact, including an empty one, is answered by
        // POST.
        GeneratedMessage response = request.ResponseDestination.Binding switch
        {
            SamlConstants.BindingUris.HttpRedirect => await this.responseGenerator.CreateRedirectBindingResponse(request, issuer),
            SamlConstants.BindingUris.HttpArtifact => await this.responseGenerator.CreateArtifactBindingResponse(request, issuer, 0),
            _ => await this.responseGenerator.CreatePostBindingResponse(request, issuer)
        };

        if (response.IsError)
        {
            // On failure the stored request is left in place.
            return await this.Error(request, response.Error, response.ErrorDescription);
        }

        // The stored request is removed only after a response was generated.
        if (storedRequestId != null)
        {
            await this.persistedGrantService.Remove(storedRequestId);
        }

        // The subject id may be null when the NameID claim is missing. The success event is raised
        // anyway.
        var subjectId = request.Subject.FindFirst(this.options.NameIdClaimType)?.Value;
        await this.userSessionService.AddServiceProvider(request.ServiceProvider.EntityId);
        await this.eventService.RaiseAsync(new SamlTokenIssuedSuccessEvent(request.Client.ClientId, request.Client.ClientName, EndpointName, subjectId));

        return new SamlGeneratedMessageResult(response, request.ResponseDestination.Location);
    }

    private async Task<ISamlEndpointResult> Error(ValidatedSamlMessage request, string error, string errorDescription)
    {
        this.logger.LogError("SAML sign-on failed: {Error} {ErrorDescription}", error, errorDescription);
        // The client id falls back to the message issuer when no client was resolved. Every field
        // may be null, since request itself may be null.
        await this.eventService.RaiseAsync(new SamlTokenIssuedFailureEvent(
            request?.Client?.ClientId ?? request?.Message?.Issuer?.Id, request?.Client?.ClientName, EndpointName,
            request?.Subject?.FindFirst(this.options.NameIdClaimType)?.Value, error, errorDescription));
        // Every failure ends on the host's error page, never as an error response to the service
        // provider.
        return await SamlEndpointRequest.Error(this.errorMessageStore, this.userInteraction, error, errorDescription);
    }
}
