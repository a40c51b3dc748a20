/*
 * Implements a SAML 2.0 service-provider authentication scheme on ASP.NET Core's remote
 * authentication handler. It serves SP metadata, sends sign-in and logout requests to one identity
 * provider, consumes that provider's sign-in responses and logout messages, and answers artifact
 * resolution calls. HandleRequestAsync routes each request by path to metadata, single-logout or
 * artifact-resolution handling, and otherwise defers to the base class, which calls
 * HandleRemoteAuthenticateAsync on the callback path. Each outbound request's message ID,
 * RelayState and properties are saved in the correlation store, so the later reply can be matched
 * and the entry then removed. IdP settings are loaded lazily into idpOptions by UpdateIdpOptions,
 * which each path that reads them calls first, and artifacts are resolved over the back channel
 * before the ordinary validators see them.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Cydetra.IdentityModel.Metadata;
using Cydetra.AspNetCore.Authentication.Saml2p.Factories;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Hosting;
using Cydetra.Saml.Logging;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    /// Also implements IAuthenticationSignOutHandler, so a sign-out for this scheme reaches
    /// SignOutAsync, which starts single logout at the IdP; that method itself clears no local
    /// session.
    /// </summary>
    public class Saml2pAuthenticationHandler : RemoteAuthenticationHandler<Saml2pAuthenticationOptions>, IAuthenticationSignOutHandler
    {
        /// <summary>
        /// Each factory's Create takes the SP options from Options.GetSamlSpOptions, called with
        /// the current AuthenticationProperties or with null, and returns the generator or
        /// validator used for one operation.
        /// </summary>
        private readonly ISamlFactory<IServiceProviderMetadataGenerator> metadataGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleSignOnRequestGenerator> signOnRequestGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutRequestGenerator> logoutRequestGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutResponseGenerator> logoutResponseGeneratorFactory;
        private readonly ISamlFactory<ISamlArtifactResolutionRequestGenerator> artifactResolutionGeneratorFactory;
        private readonly ISamlFactory<ISamlSingleSignOnResponseValidator> signOnResponseValidatorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutSpResponseValidator> logoutResponseValidatorFactory;
        private readonly ISamlFactory<ISamlSingleLogoutSpRequestValidator> logoutRequestSpValidatorFactory;
        private readonly ISamlFactory<ISamlArtifactResolveValidator> artifactResolveValidatorFactory;
        private readonly ISamlFactory<ISamlArtifactResponseGenerator> artifactResponseGeneratorFactory;
        private readonly ISamlFactory<ISamlArtifactResolveSpRequestValidator> artifactResolveRequestValidatorFactory;

        /// <summary>
        /// Posts an ArtifactResolve request through Options.Backchannel and yields the response
        /// body as a string; ExchangeSamlArtifact treats an empty or whitespace result as failure.
        /// </summary>
        private readonly ISoapRequestService soapRequestService;
        /// <summary>
        /// Holds the ID, RelayState and AuthenticationProperties of each outbound request. Add
        /// writes through the response, Get reads from the request, and Remove clears the entry
        /// once a reply is matched or rejected.
        /// </summary>
        private readonly ISamlCorrelationStore correlationStore;
        /// <summary>
        /// Consulted only for IdP-initiated responses, where no stored request ID exists to tie the
        /// response to one sign-in.
        /// </summary>
        private readonly IReplayDetectionService replayDetectionService;
        private readonly ISamlRelayStateValidator relayStateValidator;
        private readonly ISamlNameValueCollectionConverter nameValueCollectionConverter;
        private readonly IMemoryCache cache;
        private readonly ISamlMetadataSerializer metadataSerializer;

        /// <summary>
        /// IdP settings for this handler instance, filled once by UpdateIdpOptions. The field stays
        /// null until that runs, so each method that dereferences it or calls GetIdentityProvider
        /// calls UpdateIdpOptions first.
        /// </summary>
        private IdpOptions idpOptions;

        public Saml2pAuthenticationHandler(
            ISamlFactory<IServiceProviderMetadataGenerator> metadataGeneratorFactory,
            ISamlFactory<ISamlSingleSignOnRequestGenerator> signOnRequestGeneratorFactory,
            ISamlFactory<ISamlSingleLogoutRequestGenerator> logoutRequestGeneratorFactory,
            ISamlFactory<ISamlSingleLogoutResponseGenerator> logoutResponseGeneratorFactory,
            ISamlFactory<ISamlArtifactResolutionRequestGenerator> artifactResolutionGeneratorFactory,
            ISamlFactory<ISamlSingleSignOnResponseValidator> signOnResponseValidatorFactory,
            ISamlFactory<ISamlSingleLogoutSpResponseValidator> logoutResponseValidatorFactory,
            ISamlFactory<ISamlSingleLogoutSpRequestValidator> logoutRequestSpValidatorFactory,
            ISamlFactory<ISamlArtifactResolveValidator> artifactResolveValidatorFactory,
            ISamlFactory<ISamlArtifactResponseGenerator> artifactResponseGeneratorFactory,
            ISamlFactory<ISamlArtifactResolveSpRequestValidator> artifactResolveRequestValidatorFactory,
            ISoapRequestService soapRequestService,
            ISamlCorrelationStore correlationStore,
            IReplayDetectionService replayDetectionService,
            ISamlNameValueCollectionConverter nameValueCollectionConverter,
            IMemoryCache cache,
            IOptionsMonitor<Saml2pAuthenticationOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISamlRelayStateValidator relayStateValidator,
            ISamlMetadataSerializer metadataSerializer)
            : base(options, logger, encoder)
        {
            // Each dependency is checked here, so a missing registration fails when the handler is
            // constructed rather than partway through a SAML exchange.
            this.metadataGeneratorFactory = metadataGeneratorFactory ?? throw new ArgumentNullException(nameof(metadataGeneratorFactory));
            this.signOnRequestGeneratorFactory = signOnRequestGeneratorFactory ?? throw new ArgumentNullException(nameof(signOnRequestGeneratorFactory));
            this.logoutRequestGeneratorFactory = logoutRequestGeneratorFactory ?? throw new ArgumentNullException(nameof(logoutRequestGeneratorFactory));
            this.logoutResponseGeneratorFactory = logoutResponseGeneratorFactory ?? throw new ArgumentNullException(nameof(logoutResponseGeneratorFactory));
            this.artifactResolutionGeneratorFactory = artifactResolutionGeneratorFactory ?? throw new ArgumentNullException(nameof(artifactResolutionGeneratorFactory));
            this.signOnResponseValidatorFactory = signOnResponseValidatorFactory ?? throw new ArgumentNullException(nameof(signOnResponseValidatorFactory));
            this.logoutResponseValidatorFactory = logoutResponseValidatorFactory ?? throw new ArgumentNullException(nameof(logoutResponseValidatorFactory));
            this.logoutRequestSpValidatorFactory = logoutRequestSpValidatorFactory ?? throw new ArgumentNullException(nameof(logoutRequestSpValidatorFactory));
            this.artifactResolveValidatorFactory = artifactResolveValidatorFactory ?? throw new ArgumentNullException(nameof(artifactResolveValidatorFactory));
            this.artifactResponseGeneratorFactory = artifactResponseGeneratorFactory ?? throw new ArgumentNullException(nameof(artifactResponseGeneratorFactory));
            this.artifactResolveRequestValidatorFactory = artifactResolveRequestValidatorFactory ?? throw new ArgumentNullException(nameof(artifactResolveRequestValidatorFactory));

            this.soapRequestService = soapRequestService ?? throw new ArgumentNullException(nameof(soapRequestService));
            this.correlationStore = correlationStore ?? throw new ArgumentNullException(nameof(correlationStore));
            this.replayDetectionService = replayDetectionService ?? throw new ArgumentNullException(nameof(replayDetectionService));
            this.nameValueCollectionConverter = nameValueCollectionConverter ?? throw new ArgumentNullException(nameof(nameValueCollectionConverter));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
            this.relayStateValidator = relayStateValidator ?? throw new ArgumentNullException(nameof(relayStateValidator));
            this.metadataSerializer = metadataSerializer ?? throw new ArgumentNullException(nameof(metadataSerializer));
        }

        /// <summary>
        /// Handling the inbound requests is performed in this method.
        /// </summary>
        /// <returns>Whether the request has been handled.</returns>
        public override async Task<bool> HandleRequestAsync()
        {
            // The result of the license check is cached under a fixed key for 12 hours and marked
            // NeverRemove. The check therefore runs on the first request and again after expiry,
            // not on every request. If VerifyLicenseKey throws, nothing is cached, the request
            // fails, and the next request checks again.
            if (!cache.TryGetValue("b49fe2ac4a5042e8a5acba854226992e", out var keyCacheValue) || (bool)keyCacheValue == false)
            {
                LicensingService.VerifyLicenseKey(Options.Licensee, Options.LicenseKey);
                cache.Set("b49fe2ac4a5042e8a5acba854226992e", true, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromHours(12)).SetPriority(CacheItemPriority.NeverRemove));
            }

            // Metadata is matched first and is served for any HTTP method.
            if (Request.Path == Options.ServiceProviderOptions.MetadataPath)
            {
                return await HandleMetadata();
            }

            // The logout callback and the artifact resolution service are matched only when their
            // paths are configured.
            if (Options.SignedOutCallbackPath.HasValue && Options.SignedOutCallbackPath == Request.Path)
            {
                return await HandleSignOutAsync();
            }

            if (Options.ArtifactResolutionService.HasValue && Options.ArtifactResolutionService == Request.Path)
            {
                return await HandleArtifactResolutionRequest();
            }

            // An unset path never matches, so requests to /saml/slo or /saml/ars fall through to
            // the base handler. These branches only log a warning and do not stop processing.
            if (!Options.SignedOutCallbackPath.HasValue && Request.Path == "/saml/slo")
            {
                Logger.LogWarning("In Cydetra.Saml v5.2, the default value for SignedOutCallbackPath was removed. If you are using SLO, you must explicitly set SignedOutCallbackPath.");
            }

            if (!Options.ArtifactResolutionService.HasValue && Request.Path == "/saml/ars")
            {
                Logger.LogWarning("In Cydetra.Saml v5.2, the default value for ArtifactResolutionService was removed. If you are using HTTP-Artifact binding, you must explicitly set ArtifactResolutionService.");
            }

            // Everything else goes to RemoteAuthenticationHandler, which calls
            // HandleRemoteAuthenticateAsync only when the path equals the configured CallbackPath.
            return await base.HandleRequestAsync();
        }


        internal async Task<bool> HandleMetadata()
        {
            // Passing null properties gives the default SP options. The generated metadata object
            // is serialized to XML and written with the SAML metadata media type.
            var generator = metadataGeneratorFactory.Create(Options.GetSamlSpOptions(null));
            var metadata = await generator.GenerateMetadata();

            var xml = await metadataSerializer.Serialize(metadata);

            Response.ContentType = "application/samlmetadata+xml";
            await Response.WriteAsync(xml);

            // Returning true tells the authentication middleware the request is complete, so no
            // later middleware runs.
            return true;
        }

        /// <summary>
        /// Sends the user to the IdP. It builds an AuthnRequest for the binding of the IdP's single
        /// sign-on endpoint, stores its correlation entry, and writes either an HTML form response
        /// or a redirect. An unknown binding or a failed artifact-binding generation throws.
        /// </summary>
        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Without an explicit target, the user returns to the URL that triggered the
            // challenge. The properties travel in the correlation entry and become the ticket
            // properties after sign-in.
            if (string.IsNullOrEmpty(properties.RedirectUri))
            {
                properties.RedirectUri = CurrentUri;
            }

            Logger.LogInformation("Entering SAML signin handler");
            // This must run before idpOptions is read below.
            await UpdateIdpOptions();

            if (idpOptions.SingleSignOnEndpoint.BindingType == SamlBindingTypes.HttpPost)
            {
                var samlRequest = await signOnRequestGeneratorFactory.Create(Options.GetSamlSpOptions(properties))
                    .CreatePostBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId),
                        idpOptions.SingleSignOnEndpoint.Endpoint);
                await GeneratePostBindingAuthnRequest(samlRequest, properties);
            }
            else if (idpOptions.SingleSignOnEndpoint.BindingType == SamlBindingTypes.HttpRedirect)
            {
                var samlRequest = await signOnRequestGeneratorFactory.Create(Options.GetSamlSpOptions(properties))
                    .CreateRedirectBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId),
                        idpOptions.SingleSignOnEndpoint.Endpoint);
                await GenerateRedirectBindingAuthnRequest(samlRequest, properties);
            }
            else if (idpOptions.SingleSignOnEndpoint.BindingType == SamlBindingTypes.HttpArtifact)
            {
                var samlRequest = await signOnRequestGeneratorFactory.Create(Options.GetSamlSpOptions(properties))
                    .CreateArtifactBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId),
                        new EntityId(idpOptions.EntityId),
                        idpOptions.SingleSignOnEndpoint.Endpoint, 0);

                // The artifact generator reports failure through IsError. A null result or an
                // error is logged with both details and stops the challenge with an exception.
                if (samlRequest == null || samlRequest.IsError)
                {
                    Logger.LogError("Failed to create SAML request. Error: " + samlRequest?.Error + ", Description: " + samlRequest?.ErrorDescription);
                    throw new SamlMessageGeneratorException("Failed to create SAML request");
                }

                // Under the artifact binding the generator still returns a browser message, either
                // a form post or a redirect, and it is sent the same way as the plain bindings.
                if (samlRequest is GeneratedPostMessage post)
                {
                    await GeneratePostBindingAuthnRequest(post, properties);
                }
                else if (samlRequest is GeneratedRedirectMessage redirect)
                {
                    await GenerateRedirectBindingAuthnRequest(redirect, properties);
                }
                else
                {
                    throw new SamlMessageGeneratorException("Unsupported generated artifact message type. " + samlRequest.Error);
                }
            }
            else
            {
                throw new SamlNotSupportedException("An unsupported binding type has been configured");
            }
        }

        /// <summary>
        /// Stores the correlation entry first. The store writes through the response, so anything
        /// it adds to headers is in place before the body starts, after which headers can no longer
        /// change.
        /// </summary>
        private async Task GeneratePostBindingAuthnRequest(GeneratedPostMessage request, AuthenticationProperties properties)
        {
            await correlationStore.Add(Context.Response,
                    new SamlRequestCorrelationMessage(request.Message.Id.Value, request.RelayState, properties),
                    Options);

            // Content-Length is the UTF-8 byte count, not the string length; a form containing 'é'
            // takes two bytes for that character.
            var formPostBytes = Encoding.UTF8.GetBytes(request.FormPostHtml);
            Response.ContentLength = formPostBytes.Length;
            Response.ContentType = "text/html;charset=UTF-8";

            Response.Headers[HeaderNames.CacheControl] = "no-cache";
            Response.Headers[HeaderNames.Pragma] = "no-cache";
            Response.Headers[HeaderNames.Expires] = "-1";

            await Response.Body.WriteAsync(formPostBytes, 0, formPostBytes.Length);
        }

        private async Task GenerateRedirectBindingAuthnRequest(GeneratedRedirectMessage request, AuthenticationProperties properties)
        {
            // The redirect flow stores the same correlation data. SetHttpRedirectResponse then
            // appends the generator's query string to the IdP's single sign-on endpoint.
            await correlationStore.Add(Context.Response,
                    new SamlRequestCorrelationMessage(request.Message.Id.Value, request.RelayState, properties),
                    Options);

            SetHttpRedirectResponse(idpOptions.SingleSignOnEndpoint.Endpoint, request.QueryString);
        }

        /// <summary>
        /// Maps the HTTP method to a SAML binding URI and collects the message parameters. GET
        /// reads the query string as HTTP-Redirect, and POST with form content reads the form as
        /// HTTP-POST. Anything else yields null for both, so callers can report an unsupported
        /// message.
        /// </summary>
        private void ExtractBindingTypeAndParameters(out string bindingType, out NameValueCollection parameters)
        {
            if (Request.Method == "GET")
            {
                bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
                parameters = nameValueCollectionConverter.Convert(Request.Query);
            }
            else if (string.Equals(Request.Method, "POST", StringComparison.OrdinalIgnoreCase)
                     && Request.HasFormContentType
                     && Request.Body.CanRead)
            {
                bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
                parameters = nameValueCollectionConverter.Convert(Request.Form);
            }
            else
            {
                bindingType = null;
                parameters = null;
                Logger.LogWarning("Unsupported SAML response type.");
            }
        }

        /// <summary>
        /// Resolves an HTTP-Artifact message. It sends an ArtifactResolve for the SAMLart value to
        /// the IdP's artifact resolution endpoint and validates the reply against the IdP and the
        /// ID of that ArtifactResolve. It then adds the raw reply to the caller's parameters under
        /// ArtifactResponse, so later validators read the resolved message. The passed collection
        /// is changed, and each failure throws rather than returning.
        /// </summary>
        protected async Task<ValidatedSamlMessage> ExchangeSamlArtifact(NameValueCollection parameters)
        {
            // idpOptions must already be loaded; both callers run UpdateIdpOptions before this.
            if (idpOptions.ArtifactResolutionEndpoint == null)
            {
                throw new InvalidOperationException("IdP ARS Endpoint not configured");
            }

            // SAMLart holds the artifact taken from the query or the form. Its absence throws,
            // which callers turn into a failure.
            var artifact = parameters.Get("SAMLart");

            if (artifact == null)
            {
                throw new SamlArtifactNotFoundException("The response did not contain a SAML Artifact");
            }

            var artifactResolutionRequest = await artifactResolutionGeneratorFactory.Create(Options.GetSamlSpOptions(null))
                .CreateArtifactResolveRequest(new EntityId(Options.ServiceProviderOptions.EntityId),
                    artifact,
                    idpOptions.ArtifactResolutionEndpoint.Endpoint);

            var artifactResponse = await soapRequestService.SendRequest(artifactResolutionRequest, Options.Backchannel);

            if (string.IsNullOrWhiteSpace(artifactResponse))
            {
                throw new SamlArtifactResolveException("Artifact resolve failed");
            }

            // Passing the ID of the ArtifactResolve sent above gives the validator the request
            // this reply must answer.
            var validationResult = await artifactResolveValidatorFactory.Create(Options.GetSamlSpOptions(null))
                .Validate(artifactResponse, GetIdentityProvider(), artifactResolutionRequest.Message.Id);

            if (validationResult.IsError)
            {
                throw new SamlArtifactResolveException("Artifact resolve failed: " + validationResult.Error);
            }

            // This entry is added only after validation succeeds. The sign-in and logout
            // validators receive it together with the artifact binding URI.
            parameters.Add("ArtifactResponse", artifactResponse);

            return validationResult.ValidatedMessage;
        }

        /// <summary>
        /// Processes the IdP's reply on the callback path. It resolves an artifact if one is
        /// present, reads the correlation entry and validates the SAML response. It then applies
        /// either the SP-initiated checks (InResponseTo and RelayState must match the stored
        /// request) or the IdP-initiated checks (option enabled, no InResponseTo, not replayed).
        /// Any exception becomes a failed result carrying whatever properties were found.
        /// </summary>
        protected override async Task<HandleRequestResult> HandleRemoteAuthenticateAsync()
        {
            Logger.LogInformation("Entering SAML authentication handler");

            // Declared outside the try so the catch can still attach the correlated properties to
            // the failure.
            AuthenticationProperties authProperties = null;
            try
            {
                await UpdateIdpOptions();
                ExtractBindingTypeAndParameters(out var bindingType, out var parameters);

                // An artifact replaces the front-channel message. After resolution the parameters
                // also hold ArtifactResponse, and validation uses the artifact binding URI; the
                // returned message itself is not needed here.
                if (parameters?.Get("SAMLart") != null)
                {
                    await ExchangeSamlArtifact(parameters);
                    bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
                }

                // Read before the binding check and validation, so the stored properties can
                // select SP options and accompany failures. Null means no matching outbound
                // request was found.
                var correlationMessage = await correlationStore.Get(Request, Options);

                if (correlationMessage != null)
                {
                    authProperties = correlationMessage.AuthenticationProperties;
                }

                // This failure carries no properties, even when a correlation entry was found.
                if (bindingType == null || parameters == null)
                {
                    return HandleRequestResult.Fail("Unsupported SAML response type");
                }

                var result = await signOnResponseValidatorFactory.Create(Options.GetSamlSpOptions(authProperties))
                    .Validate(parameters, bindingType, Request.GetEncodedUrl(), Options.ServiceProviderOptions.EntityId,
                        GetIdentityProvider());

                if (result.IsError)
                {
                    // With SkipUnrecognizedRequests set, a response that fails validation is
                    // passed over, and the rest of the pipeline gets the request instead of an
                    // error.
                    if (Options.SkipUnrecognizedRequests)
                    {
                        Logger.LogInformation("Skipping SAML request for scheme '" + Scheme.Name + "'");
                        return HandleRequestResult.SkipHandler();
                    }

                    return HandleRequestResult.Fail(result.Error, authProperties);
                }

                var samlResponse = (SamlResponse)result.ValidatedMessage.Message;

                // Case: no correlation entry and IdP-initiated SSO disabled. A response without
                // InResponseTo is IdP-initiated; one with InResponseTo answers a request whose
                // correlation entry is gone, which is reported as expired.
                if (correlationMessage == null && !Options.AllowIdpInitiatedSso)
                {
                    if (samlResponse.InResponseTo?.Value == null)
                    {
                        return HandleRequestResult.Fail("IdP-initiated response received but IdP-initiated SSO is not enabled");
                    }

                    return HandleRequestResult.Fail("Sign in request expired");
                }

                // IdP-initiated path: the user lands on IdPInitiatedSsoCompletionPath. A
                // RelayState is kept in Items only when the validator accepts it against
                // AllowedIdpInitiatedRelayStates; a rejected RelayState is dropped, not failed.
                if (correlationMessage == null && Options.AllowIdpInitiatedSso)
                {
                    authProperties = new AuthenticationProperties { RedirectUri = Options.IdPInitiatedSsoCompletionPath };

                    if (!string.IsNullOrWhiteSpace(result.ValidatedMessage.RelayState))
                    {
                        if (await relayStateValidator.Validate(result.ValidatedMessage.RelayState, Options.AllowedIdpInitiatedRelayStates))
                        {
                            authProperties.Items.Add("RelayState", result.ValidatedMessage.RelayState);
                        }
                    }

                    // A response carrying InResponseTo answers some SP request. Accepting it
                    // without a correlation entry would skip the request match, so it is refused.
                    if (samlResponse.InResponseTo?.Value != null)
                    {
                        return HandleRequestResult.Fail("SP-initiated response received using IdP-initiated flow", authProperties);
                    }

                    // Replay is checked by the response's own ID because this flow has no stored
                    // request ID to consume.
                    if (await replayDetectionService.IsReplayed(samlResponse.Id.Value))
                    {
                        Logger.LogError("IdP-initiated response has been replayed");
                        return HandleRequestResult.Fail("IdP-initiated response has been replayed", authProperties);
                    }
                }
                else
                {
                    // SP-initiated path: the correlation entry is removed whatever the outcome, so
                    // one stored request can be answered only once. For example, a stored ID _a1
                    // with a response InResponseTo _b2 fails here, and the entry is already gone
                    // for any retry.
                    if (correlationMessage.MessageId != samlResponse?.InResponseTo?.Value)
                    {
                        await correlationStore.Remove(Response, Options);
                        return HandleRequestResult.Fail("Invalid InResponseTo value", authProperties);
                    }

                    if (correlationMessage.RelayState != result.ValidatedMessage.RelayState)
                    {
                        await correlationStore.Remove(Response, Options);
                        return HandleRequestResult.Fail("Invalid RelayState value", authProperties);
                    }

                    await correlationStore.Remove(Response, Options);
                }

                // The identity uses the validated subject's claims with the scheme name as
                // authentication type, so IsAuthenticated is true. The base class then signs the
                // ticket in with its SignInScheme.
                var ticket = new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(result.ValidatedMessage.Subject.Claims, Scheme.Name)),
                    authProperties, Scheme.Name);
                return HandleRequestResult.Success(ticket);
            }
            catch (Exception exception)
            {
                // A signature failure with metadata-based configuration asks the manager to
                // refresh, so later requests may get new signing certificates. The idpOptions
                // already loaded in this instance is not changed.
                if (exception is SignatureValidationException && Options.IdentityProviderConfigurationManager != null)
                {
                    Microsoft.IdentityModel.Logging.LogHelper.LogInformation("Requesting metadata refresh from IdentityProviderConfigurationManager");
                    Options.IdentityProviderConfigurationManager.RequestRefresh();
                }

                return HandleRequestResult.Fail(exception, authProperties);
            }
        }



        /// <summary>
        /// Starts SP-initiated single logout. After the defaults and guards below, it sends a
        /// LogoutRequest to the IdP's single logout endpoint in the configured binding and stores a
        /// correlation entry that HandleSignOutResponse later checks.
        /// </summary>
        public async Task SignOutAsync(AuthenticationProperties properties)
        {
            // RedirectUri defaults to the site root. It is also where HandleSignOutResponse
            // redirects after a valid LogoutResponse.
            properties ??= new AuthenticationProperties();

            if (string.IsNullOrEmpty(properties.RedirectUri))
            {
                properties.RedirectUri = "/";
            }

            Logger.LogInformation("Entering SAML signout handler");

            // With no authenticated user, or (below) no IdP logout endpoint, nothing is sent and
            // the user is redirected straight to RedirectUri.
            if (!Context.User.IsAuthenticated())
            {
                Logger.LogInformation("No authenticated user. Redirecting to RedirectUri of " + properties.RedirectUri);
                Response.Redirect(properties.RedirectUri);
                return;
            }

            await UpdateIdpOptions();

            if (idpOptions.SingleLogoutEndpoint == null)
            {
                Logger.LogInformation($"The 'IdentityProviderOptions.SingleLogoutEndpoint' is not configured. Redirecting to RedirectUri of " + properties.RedirectUri);
                Response.Redirect(properties.RedirectUri);
                return;
            }

            var options = Options.GetSamlSpOptions(properties);

            // The scheme is required before any message is sent; HandleSignOutRequest signs out of
            // Options.SignOutScheme when the IdP starts a logout.
            if (string.IsNullOrWhiteSpace(options.SignOutScheme))
            {
                throw new InvalidOperationException("The 'SignOutScheme' is not configured.");
            }

            if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpPost)
            {
                var message = await logoutRequestGeneratorFactory.Create(options)
                    .CreatePostBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId),
                        idpOptions.SingleLogoutEndpoint.Endpoint);

                await correlationStore.Add(Context.Response,
                        new SamlRequestCorrelationMessage(message.Message.Id.Value, message.RelayState, properties),
                        Options);

                await SetHttpPostResponse(message);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpRedirect)
            {
                var message = await logoutRequestGeneratorFactory.Create(options)
                    .CreateRedirectBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId),
                        idpOptions.SingleLogoutEndpoint.Endpoint);

                await correlationStore.Add(Context.Response,
                        new SamlRequestCorrelationMessage(message.Message.Id.Value, message.RelayState, properties),
                        Options);

                SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, message.QueryString);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpArtifact)
            {
                // The endpoint URI is rebuilt from its OriginalString. As in the challenge, the
                // artifact generator returns a form post or a redirect, and the correlation entry
                // is stored before either response is written.
                var message = await logoutRequestGeneratorFactory.Create(options)
                    .CreateArtifactBindingRequest(new EntityId(Options.ServiceProviderOptions.EntityId),
                        new EntityId(idpOptions.EntityId),
                        new Uri(idpOptions.SingleLogoutEndpoint.Endpoint.OriginalString),
                        0);

                if (message == null || message.IsError)
                {
                    Logger.LogError("Failed to create SAML request. Error: " + message?.Error + ", Description: " + message?.ErrorDescription);
                    throw new SamlMessageGeneratorException("Failed to create SAML request");
                }

                if (message is GeneratedPostMessage post)
                {
                    await correlationStore.Add(Context.Response,
                        new SamlRequestCorrelationMessage(message.Message.Id.Value, message.RelayState, properties),
                        Options);

                    await SetHttpPostResponse(post);
                }
                else if (message is GeneratedRedirectMessage redirect)
                {
                    await correlationStore.Add(Context.Response,
                        new SamlRequestCorrelationMessage(message.Message.Id.Value, message.RelayState, properties),
                        Options);

                    SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, redirect.QueryString);
                }
                else
                {
                    throw new SamlMessageGeneratorException("Unsupported generated artifact message type. " + message.Error);
                }
            }
            else
            {
                throw new SamlNotSupportedException("An unsupported binding type has been configured");
            }
        }

        /// <summary>
        /// Loads IdP settings once per handler instance. Static IdentityProviderOptions take
        /// precedence; otherwise the configuration manager is queried, honouring request abort. If
        /// neither is set, idpOptions stays null, and a value already loaded is never replaced
        /// here.
        /// </summary>
        protected async Task UpdateIdpOptions()
        {
            if (idpOptions == null && Options.IdentityProviderOptions != null)
            {
                idpOptions = Options.IdentityProviderOptions;
            }
            else if (idpOptions == null && Options.IdentityProviderOptions == null
                                        && Options.IdentityProviderConfigurationManager != null)
            {
                idpOptions = await Options.IdentityProviderConfigurationManager.GetConfigurationAsync(Context.RequestAborted);
            }
        }

        /// <summary>
        /// Builds, on every call, the IdP model the validators check against. It takes the entity
        /// ID, the single SSO endpoint and the signing certificates copied into a list from
        /// idpOptions, plus the single logout endpoint only when one is configured.
        /// </summary>
        private IdentityProvider GetIdentityProvider()
        {
            var idp = new IdentityProvider
            {
                EntityId = idpOptions.EntityId,
                SingleSignOnService = new System.Collections.Generic.List<Service>
                {
                    idpOptions.SingleSignOnEndpoint.ToService()
                },
                SigningCertificates = idpOptions.SigningCertificates.ToList()
            };

            if (idpOptions.SingleLogoutEndpoint != null)
            {
                idp.SingleLogoutService = new System.Collections.Generic.List<Service>
                {
                    idpOptions.SingleLogoutEndpoint.ToService()
                };
            }

            return idp;
        }


        /// <summary>
        /// Entry point for the configured SignedOutCallbackPath. Parameters are tested in the order
        /// SAMLart, SAMLRequest, SAMLResponse, so a message carrying more than one is handled as
        /// the first match. With none, or with an unsupported method, it logs and returns true,
        /// ending the request with an empty response.
        /// </summary>
        protected async Task<bool> HandleSignOutAsync()
        {
            ExtractBindingTypeAndParameters(out var bindingType, out var parameters);
            var basePath = $"{Context.Request.Scheme}://{Context.Request.Host}{Context.Request.PathBase}";

            if (parameters?.Get("SAMLart") != null)
                return await HandleSignOutArtifactResponse(parameters, basePath);
            if (parameters?.Get("SAMLRequest") != null)
                return await HandleSignOutRequest(bindingType, parameters, basePath);
            if (parameters?.Get("SAMLResponse") != null)
                return await HandleSignOutResponse(bindingType, parameters, basePath);
            
            Logger.LogWarning("Unsupported SAML logout message type.");
            return true;
        }

        /// <summary>
        /// Resolves the artifact, then routes on the message type inside the ArtifactResponse. A
        /// LogoutRequest or LogoutResponse goes to the matching handler with the artifact binding
        /// URI and the parameters, which now hold the ArtifactResponse.
        /// </summary>
        protected async Task<bool> HandleSignOutArtifactResponse(NameValueCollection parameters, string basePath)
        {
            // This must precede ExchangeSamlArtifact, which reads the IdP artifact resolution
            // endpoint.
            await UpdateIdpOptions();

            var resolvedArtifact = await ExchangeSamlArtifact(parameters);
            var bindingType = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";

            if (resolvedArtifact.Message is not SamlArtifactResponse artifactResponse)
            {
                throw new SamlArtifactResolveException("Invalid artifact response message type");
            }

            return artifactResponse.SamlMessageType switch
            {
                "LogoutRequest" => await HandleSignOutRequest(bindingType, parameters, basePath),
                "LogoutResponse" => await HandleSignOutResponse(bindingType, parameters, basePath),
                _ => throw new SamlArtifactResolveException("Unsupported inner ArtifactResponse message type '" + artifactResponse.SamlMessageType + "'.")
            };
        }
        
        /// <summary>
        /// Completes SP-initiated logout. It validates the IdP's LogoutResponse, then requires the
        /// correlation entry, a matching RelayState and an InResponseTo equal to the stored request
        /// ID. Each failure removes the correlation entry and either returns false or throws,
        /// depending on ThrowOnLogoutErrors.
        /// </summary>
        private async Task<bool> HandleSignOutResponse(string bindingType, NameValueCollection parameters, string basePath)
        {
            await UpdateIdpOptions();

            var result = await logoutResponseValidatorFactory.Create(Options.GetSamlSpOptions(null)).Validate(parameters, bindingType, Request.GetEncodedUrl(), basePath, Options.ServiceProviderOptions.EntityId, GetIdentityProvider());

            if (result.IsError)
            {
                return await ProcessLogoutResponseError("Logout Response validation failed: " + result.Error);
            }

            // The as cast gives null for another message type, and the InResponseTo check below
            // then compares the stored ID against null.
            var samlResponse = result.ValidatedMessage.Message as SamlResponse;

            var data = await correlationStore.Get(Request, Options);

            if (data == null)
            {
                return await ProcessLogoutResponseError("Correlation Cookie not found. Logout Request has expired");
            }

            if (data.RelayState != result.ValidatedMessage.RelayState)
            {
                return await ProcessLogoutResponseError("Logout Response RelayState does not match RelayState stored in Correlation Cookie");
            }

            if (data.MessageId != samlResponse?.InResponseTo?.Value)
            {
                return await ProcessLogoutResponseError("Logout Response InResponseTo value on request does not match stored UserId");
            }

            Logger.LogInformation("Logout Response Validated");

            // The entry is removed on success too, so the same response cannot complete logout
            // twice.
            await correlationStore.Remove(Response, Options);

            // Returns true even without a redirect, which ends the request with an empty response.
            if (!string.IsNullOrEmpty(data.AuthenticationProperties?.RedirectUri))
            {
                Response.Redirect(data.AuthenticationProperties.RedirectUri);
            }

            return true;
        }

        /// <summary>
        /// Handles a LogoutRequest sent by the IdP. It validates the request against the current
        /// user and signs the local session out of Options.SignOutScheme. It then replies to the
        /// IdP with a LogoutResponse in the binding of the IdP's single logout endpoint. A
        /// validation failure skips the local sign-out.
        /// </summary>
        protected async Task<bool> HandleSignOutRequest(string bindingType, NameValueCollection parameters, string basePath)
        {
            await UpdateIdpOptions();

            var result = await logoutRequestSpValidatorFactory.Create(Options.GetSamlSpOptions(null)).Validate(parameters, bindingType, Request.GetEncodedUrl(), basePath, Options.ServiceProviderOptions.EntityId, GetIdentityProvider(), Context.User);

            if (result.IsError)
            {
                return ProcessLogoutError("Logout Request validation failed: " + result.Error);
            }

            // The local sign-out runs before the reply is generated, so the session ends even if
            // building the reply later throws.
            await SignOutCookie(Options.SignOutScheme);

            if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpPost)
            {
                var response = await logoutResponseGeneratorFactory.Create(Options.GetSamlSpOptions(null))
                    .CreatePostBindingResponse(result.ValidatedMessage, Options.ServiceProviderOptions.EntityId);
                await SetHttpPostResponse(response);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpRedirect)
            {
                var response = await logoutResponseGeneratorFactory.Create(Options.GetSamlSpOptions(null))
                    .CreateRedirectBindingResponse(result.ValidatedMessage, Options.ServiceProviderOptions.EntityId);

                SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, response.QueryString);
            }
            else if (idpOptions.SingleLogoutEndpoint.BindingType == SamlBindingTypes.HttpArtifact)
            {
                // As elsewhere, the artifact-binding generator yields a form post or a redirect to
                // send through the browser.
                var message = await logoutResponseGeneratorFactory.Create(Options.GetSamlSpOptions(null))
                    .CreateArtifactBindingResponse(result.ValidatedMessage, Options.ServiceProviderOptions.EntityId, 0);

                if (message == null || message.IsError)
                {
                    Logger.LogError("Failed to create SAML response. Error: " + message?.Error + ", Description: " + message?.ErrorDescription);

                    throw new SamlMessageGeneratorException("Failed to create SAML response");
                }

                if (message is GeneratedPostMessage post)
                {
                    await SetHttpPostResponse(post);
                }
                else if (message is GeneratedRedirectMessage redirect)
                {
                    SetHttpRedirectResponse(idpOptions.SingleLogoutEndpoint.Endpoint, redirect.QueryString);
                }
                else
                {
                    throw new SamlMessageGeneratorException("Unsupported generated artifact message type. " + message.Error);
                }
            }
            else
            {
                throw new SamlNotSupportedException("An unsupported binding type has been configured");
            }

            return true;
        }

        /// <summary>
        /// Virtual so a subclass can change how the local session is ended; by default it signs out
        /// the named scheme on the current context.
        /// </summary>
        protected virtual async Task SignOutCookie(string cookie)
        {
            await Context.SignOutAsync(cookie);
        }

        /// <summary>
        /// Writes the generator's HTML form as the whole body, with the same byte-accurate
        /// Content-Length and no-cache headers used for sign-in requests.
        /// </summary>
        protected virtual async Task SetHttpPostResponse(GeneratedPostMessage message)
        {
            var formPostBytes = Encoding.UTF8.GetBytes(message.FormPostHtml);
            Response.ContentLength = formPostBytes.Length;
            Response.ContentType = "text/html;charset=UTF-8";

            Response.Headers[HeaderNames.CacheControl] = "no-cache";
            Response.Headers[HeaderNames.Pragma] = "no-cache";
            Response.Headers[HeaderNames.Expires] = "-1";

            await Response.Body.WriteAsync(formPostBytes, 0, formPostBytes.Length);
        }

        /// <summary>
        /// Builds the redirect URL from the endpoint without its trailing slash, followed by the
        /// query string. For example, an endpoint ending in /slo/ with no query gives .../slo?q,
        /// where q is the generated string; an endpoint already holding ?tenant=a gets &amp;q
        /// instead. The false argument makes it a temporary redirect.
        /// </summary>
        protected virtual void SetHttpRedirectResponse(Uri endpoint, string queryString)
        {
            Response.AddNoCacheHeaders();

            var separator = string.IsNullOrWhiteSpace(endpoint.Query) ? "?" : "&";
            Response.Redirect(endpoint.OriginalString.RemoveTrailingSlash() + separator + queryString, false);
        }

        /// <summary>
        /// Logs the error, then either returns false, so the request continues to later middleware,
        /// or throws InvalidOperationException when ThrowOnLogoutErrors is set.
        /// </summary>
        private bool ProcessLogoutError(string errorMessage)
        {
            Logger.LogError(errorMessage);

            if (!Options.ThrowOnLogoutErrors)
            {
                return false;
            }

            throw new InvalidOperationException(errorMessage);
        }

        /// <summary>
        /// For logout responses the correlation entry is removed first, so a failed response also
        /// ends the pending logout.
        /// </summary>
        private async Task<bool> ProcessLogoutResponseError(string errorMessage)
        {
            await correlationStore.Remove(Response, Options);
            return ProcessLogoutError(errorMessage);
        }


        /// <summary>
        /// Answers an ArtifactResolve sent by the IdP over the back channel. The request must be a
        /// POST with a text/xml media type and a readable, non-empty body. After validation against
        /// the IdP, the generator builds the SOAP ArtifactResponse for the resolved message, which
        /// is written as text/xml. Each rejected check and any generator failure goes through
        /// HandleArtifactResolutionRequestError.
        /// </summary>
        protected async Task<bool> HandleArtifactResolutionRequest()
        {
            Logger.LogDebug("Received artifact resolution request");

            if (!string.Equals(Request.Method, "POST", StringComparison.OrdinalIgnoreCase))
            {
                return HandleArtifactResolutionRequestError(
                    "Request received with invalid HTTP method '" + Request.Method + "'");
            }

            // Contains accepts media-type parameters, so text/xml; charset=utf-8 passes, while a
            // missing Content-Type fails.
            if (Request.ContentType == null || !Request.ContentType.Contains("text/xml", StringComparison.OrdinalIgnoreCase))
            {
                return HandleArtifactResolutionRequestError("Request received with invalid media type");
            }

            if (!Request.Body.CanRead)
            {
                return HandleArtifactResolutionRequestError("Request received with unreadable body");
            }

            string request;
            // The whole body is read as text, so the SOAP envelope is held in memory before
            // validation.
            using (var stream = new StreamReader(Request.Body))
            {
                request = await stream.ReadToEndAsync();
            }

            if (string.IsNullOrWhiteSpace(request))
            {
                return HandleArtifactResolutionRequestError("Empty request received");
            }

            await UpdateIdpOptions();
            var requestValidationResult = await artifactResolveRequestValidatorFactory.Create(Options.GetSamlSpOptions(null))
                .Validate(request, GetIdentityProvider());

            if (requestValidationResult.IsError)
            {
                // The validated message is logged only when the validator produced one. The error
                // and its description are passed on to be logged by
                // HandleArtifactResolutionRequestError.
                if (requestValidationResult.ValidatedMessage != null)
                {
                    Logger.LogError(
                        requestValidationResult.Error + "\n" + new ValidatedSamlMessageLog(requestValidationResult.ValidatedMessage));
                }

                return HandleArtifactResolutionRequestError(requestValidationResult.Error + ". " + requestValidationResult.ErrorDescription);
            }

            // Generator exceptions are caught, so they are logged with their stack trace and
            // reported through the same error path as validation failures.
            try
            {
                var respondGenerator = artifactResponseGeneratorFactory.Create(Options.GetSamlSpOptions(null));
                var artifactResponse = await respondGenerator.CreateSoapBindingResponse(requestValidationResult.ValidatedMessage, Options.ServiceProviderOptions.EntityId);

                Response.ContentType = "text/xml";
                await Response.WriteAsync(artifactResponse.SoapMessage);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to create SAML artifact response");
                return HandleArtifactResolutionRequestError("Failed to create SAML artifact response");
            }
        }

        /// <summary>
        /// Logs the specific reason, then throws SamlArtifactResolveException with a fixed message,
        /// so the detail stays in the log and is not carried by the exception.
        /// </summary>
        private bool HandleArtifactResolutionRequestError(string logMessage)
        {
            Logger.LogError(logMessage);
            throw new SamlArtifactResolveException("Failed to process artifact resolution request");
        }
    }
}
