using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Endpoints.Results;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// Single logout started by a service provider. A valid LogoutRequest records the logout with the
/// host, signs the user out, and then logs the session's other service providers out one after
/// another (each LogoutResponse comes back here for the next); the requester is answered with a
/// LogoutResponse last. A requester without a logout endpoint is sent to the host's logout page.
/// Messages may come by HTTP-Redirect, HTTP-POST or HTTP-Artifact. How the host shows errors is the
/// subclass's choice.
/// </summary>
public abstract class SamlBaseSingleLogoutEndpoint : ISamlEndpoint
{
    private readonly ISamlSingleLogoutRequestValidator requestValidator;
    private readonly ISamlSingleLogoutIdpResponseValidator responseValidator;
    private readonly ISamlSingleLogoutResponseGenerator generator;
    private readonly ISamlPersistedGrantService persistedGrantService;
    private readonly ISamlUserSessionService userSessionService;
    private readonly ISamlSignOutUrlGenerationService signOutService;
    private readonly ISamlArtifactResolutionService artifactResolutionService;
    private readonly ISamlNameValueCollectionConverter nameValueCollectionConverter;
    private readonly ISamlIdentityServerLogoutMessageStore logoutMessageStore;
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly ISamlIterativeSloService iterativeSloService;
    private readonly ILogger<SamlBaseSingleLogoutEndpoint> logger;

    protected SamlBaseSingleLogoutEndpoint(
        ISamlSingleLogoutRequestValidator requestValidator,
        ISamlSingleLogoutIdpResponseValidator responseValidator,
        ISamlSingleLogoutResponseGenerator generator,
        ISamlPersistedGrantService persistedGrantService,
        ISamlUserSessionService userSessionService,
        ISamlSignOutUrlGenerationService signOutService,
        ISamlArtifactResolutionService artifactResolutionService,
        ISamlNameValueCollectionConverter nameValueCollectionConverter,
        ISamlIdentityServerLogoutMessageStore logoutMessageStore,
        ISamlPathConfiguration pathConfiguration,
        ISamlIterativeSloService iterativeSloService,
        SamlIdpOptions options,
        ILogger<SamlBaseSingleLogoutEndpoint> logger)
    {
        this.requestValidator = requestValidator ?? throw new ArgumentNullException(nameof(requestValidator));
        this.responseValidator = responseValidator ?? throw new ArgumentNullException(nameof(responseValidator));
        this.generator = generator ?? throw new ArgumentNullException(nameof(generator));
        this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
        this.userSessionService = userSessionService ?? throw new ArgumentNullException(nameof(userSessionService));
        this.signOutService = signOutService ?? throw new ArgumentNullException(nameof(signOutService));
        this.artifactResolutionService = artifactResolutionService ?? throw new ArgumentNullException(nameof(artifactResolutionService));
        this.nameValueCollectionConverter = nameValueCollectionConverter ?? throw new ArgumentNullException(nameof(nameValueCollectionConverter));
        this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.iterativeSloService = iterativeSloService ?? throw new ArgumentNullException(nameof(iterativeSloService));
        if (options == null) throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ISamlEndpointResult> Process(HttpContext context)
    {
        // Null means the method or content type fits no supported binding.
        var received = await SamlEndpointRequest.Read(context, this.nameValueCollectionConverter);
        if (received == null)
        {
            return this.CreateEndSessionResult(true, "Invalid SAML Request", "Unsupported HTTP method or content type");
        }

        var parameters = received.Parameters;
        var bindingType = received.BindingType;
        // A resolved artifact is added as ArtifactResponse, and the binding becomes HTTP-Artifact
        // so that validation checks it as such.
        var artifact = parameters.Get("SAMLart");
        if (artifact != null)
        {
            // If nothing resolves, Get returns null afterwards, so the message falls through to
            // the missing-parameter error unless another parameter is present.
            parameters.Add("ArtifactResponse", await this.artifactResolutionService.ResolveArtifact(artifact));
            bindingType = SamlConstants.BindingUris.HttpArtifact;
        }

        // Requests are checked before responses, so a message carrying both is handled as a
        // request.
        if (parameters.Get("SAMLRequest") != null || IsArtifactOf(parameters, SamlMessageType.LogoutRequest))
        {
            return await this.ProcessLogoutRequest(context, parameters, bindingType, received.RawUrl);
        }

        if (parameters.Get("SAMLResponse") != null || IsArtifactOf(parameters, SamlMessageType.LogoutResponse))
        {
            return await this.ProcessLogoutResponse(context, parameters, bindingType, received.RawUrl);
        }

        return this.CreateEndSessionResult(true, "Invalid SAML Request", "Missing SAML request or response parameter");
    }

    /// <summary>
    /// The result that shows the host's end of the session, or its error.
    /// </summary>
    protected abstract ISamlEndpointResult CreateEndSessionResult(bool isError, string error, string errorDescription);

    private async Task<ISamlEndpointResult> ProcessLogoutRequest(HttpContext context, System.Collections.Specialized.NameValueCollection parameters, string bindingType, string rawUrl)
    {
        // Read before validation because the validator takes the user; null when nobody is signed
        // in.
        var user = await this.userSessionService.GetUser();
        var validation = await this.requestValidator.Validate(parameters, bindingType, rawUrl, user);
        if (validation.IsError)
        {
            return this.CreateEndSessionResult(true, validation.Error, validation.ErrorDescription);
        }

        var request = validation.ValidatedMessage;
        var requesterId = request.ServiceProvider.EntityId;
        var data = new SamlIterativeSloData { RequestingServiceProviderId = requesterId };
        // With no user there is nothing to sign out; only the requester is answered, and data
        // holds just its ID.
        if (user != null)
        {
            if (request.Client == null)
            {
                return this.CreateEndSessionResult(true, "Unknown Service Provider", $"No client is registered for service provider '{requesterId}'");
            }

            // The logout is stored first because its LogoutId keys both the SLO data and the
            // host's logout page.
            var stored = await this.logoutMessageStore.Store(request.Client, user);
            if (stored.IsError)
            {
                return this.CreateEndSessionResult(true, stored.ErrorCode, stored.ErrorDescription);
            }

            data = await this.iterativeSloService.CreateSloData(stored.LogoutId, requesterId);
            // Returns before SignOutAsync, so here the host's logout page ends the session.
            if (request.ResponseDestination == null)
            {
                this.logger.LogDebug("Service provider {EntityId} has no logout endpoint: ending the session at the host's logout page", requesterId);
                return new SamlRedirectResult(this.signOutService.CreateLogoutPageUrl(stored.LogoutId));
            }

            // With no scheme given, this signs out of the default sign-out scheme.
            await context.SignOutAsync();
        }

        // With a user the endpoint was already checked above, so this can only fail when no user
        // is signed in.
        if (request.ResponseDestination == null)
        {
            return this.CreateEndSessionResult(true, "Invalid Service Provider", $"Service provider '{requesterId}' has no logout endpoint");
        }

        // Kept for the final LogoutResponse, because the replies from other service providers
        // carry only SLO state.
        data.RequestId = request.Message.Id.Value;
        data.RelayState = request.RelayState;
        data.ResponseDestination = request.ResponseDestination;
        return await this.Continue(data);
    }

    private async Task<ISamlEndpointResult> ProcessLogoutResponse(HttpContext context, System.Collections.Specialized.NameValueCollection parameters, string bindingType, string rawUrl)
    {
        var validation = await this.responseValidator.Validate(parameters, bindingType, rawUrl);
        if (validation.IsError)
        {
            // A service provider that failed to log out does not stop the others.
            this.logger.LogWarning("LogoutResponse not accepted: {Error} {ErrorDescription}", validation.Error, validation.ErrorDescription);
        }

        // Read even from a rejected response so that the chain goes on; with no message it is
        // null.
        var inResponseTo = (validation.ValidatedMessage?.Message as SamlResponse)?.InResponseTo?.Value;
        var data = await this.persistedGrantService.TakeSloState(inResponseTo);
        // A null or unknown InResponseTo ends here with an error.
        if (data == null)
        {
            return this.CreateEndSessionResult(true, "Invalid SAML Response", "The LogoutResponse answers no logout in progress");
        }

        return await this.Continue(data);
    }

    /// <summary>
    /// Logs out the next service provider, or answers the requester when none is left.
    /// </summary>
    private async Task<ISamlEndpointResult> Continue(SamlIterativeSloData data)
    {
        // A non-null result is the logout message for the next service provider, whose reply comes
        // back through ProcessLogoutResponse.
        var next = await this.iterativeSloService.ProcessNext(data);
        if (next != null)
        {
            return next;
        }

        // The original request is rebuilt from the stored ID, issuer and relay state, since the
        // message itself is not kept across the round trips.
        var request = new ValidatedSamlMessage
        {
            Message = new SamlRequest
            {
                Id = new Saml2Id(data.RequestId),
                Type = SamlMessageType.LogoutRequest,
                Issuer = new EntityId(data.RequestingServiceProviderId)
            },
            RelayState = data.RelayState,
            ResponseDestination = data.ResponseDestination
        };

        var issuer = this.pathConfiguration.IssuerUri;
        // Answers with the binding of the requester's endpoint; every binding other than POST and
        // Artifact gets Redirect.
        GeneratedMessage response = data.ResponseDestination.Binding switch
        {
            SamlConstants.BindingUris.HttpPost => await this.generator.CreatePostBindingResponse(request, issuer),
            SamlConstants.BindingUris.HttpArtifact => await this.generator.CreateArtifactBindingResponse(request, issuer, 0),
            _ => await this.generator.CreateRedirectBindingResponse(request, issuer)
        };

        if (response.IsError)
        {
            return this.CreateEndSessionResult(true, response.Error, response.ErrorDescription);
        }

        this.logger.LogDebug("Answering the LogoutRequest of service provider {EntityId}", data.RequestingServiceProviderId);
        // Sent to the requester's logout endpoint.
        return new SamlGeneratedMessageResult(response, data.ResponseDestination.Location);
    }

    /// <summary>
    /// Whether a resolved artifact carries a message of the given type.
    /// </summary>
    private static bool IsArtifactOf(System.Collections.Specialized.NameValueCollection parameters, string messageType)
    {
        var artifactResponse = parameters.Get("ArtifactResponse");
        // False when no artifact was resolved into the parameters.
        return artifactResponse != null && new SamlArtifactResponse(artifactResponse).SamlMessageType == messageType;
    }
}
