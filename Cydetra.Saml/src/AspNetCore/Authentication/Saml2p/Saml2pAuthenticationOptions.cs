/*
 * Holds the settings for the SAML2P remote authentication scheme, checks them, and turns them into
 * the per-request SamlSpOptions the rest of the library consumes. Service provider settings live
 * in SpOptions and identity provider settings in IdpOptions, and each has its own Validate that
 * the outer Validate calls. Saml2pAuthenticationPostConfigureOptions runs an optional augmenter
 * and fills in a back-channel HttpClient and a sign-out scheme. When only a metadata address is
 * given, it also builds a configuration manager that loads IdpOptions from a URL or a local file.
 * GetSamlSpOptions then copies the settings, letting a challenge's properties override a few of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Tokens;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Parsers;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using Microsoft.IdentityModel.Tokens.Saml2;
using System.Net.Http;
using Microsoft.Extensions.Options;
using System.IO;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class Saml2pAuthenticationOptions : RemoteAuthenticationOptions
    {
        /// <summary>
        /// Once a configuration manager is built from IdentityProviderMetadataAddress, metadata is
        /// re-read at this interval. PostConfigure rejects values under five minutes, so the
        /// 12-hour default passes and exactly 5 minutes is allowed.
        /// </summary>
        public TimeSpan IdentityProviderMetadataRefreshInterval = TimeSpan.FromHours(12);

        public bool IdentityProviderMetadataRequireHttps { get; set; } = true;

        public bool RequireValidMetadataSignature { get; set; } = true;

        public bool ThrowOnLogoutErrors { get; set; } = true;

        public string ProtocolBinding { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";

        public string NameIdClaimType { get; set; } = System.Security.Claims.ClaimTypes.NameIdentifier;

        public ICollection<string> AllowedIdpInitiatedRelayStates { get; set; } = new List<string>();

        public SamlCspOptions SamlCspOptions { get; set; } = new();
        
        public SigningOptions SigningOptions { get; set; } = new();

        /// <summary>
        /// Should we require that any received SAML message contains the destination url property.
        /// Set this to true unless there is a genuine reason why the destination attribute can't be included
        /// as setting this too false might allow replay attacks.
        /// </summary>
        public bool RequireSamlMessageDestination { get; set; } = true;

        /// <summary>
        /// Whether the artifact responses should contain a signature 
        /// </summary>
        public bool RequireSignedArtifactResponses { get; set; } = true;

        /// <summary>
        /// Whether the artifact resolution request should be signed or not
        /// </summary>
        public bool RequireSignedArtifactResolveRequests { get; set; } = true;

        /// <summary>
        /// Gets or sets the amount of time the message timestamp can "drift" and still be considered valid
        /// </summary>
        public TimeSpan MessageTrustLength { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Gets or sets which delivery binding should be used for delivering artifact request responses  
        /// </summary>
        public string ArtifactDeliveryBindingType { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";

        /// <summary>
        /// Gets or sets the amount of time the base64 encoded artifact is valid for
        /// </summary>
        public TimeSpan ArtifactLifeTime { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// The constructor sets the callback path and correlation cookie defaults. CallbackPath
        /// must keep a value, or Validate throws.
        /// </summary>
        public Saml2pAuthenticationOptions() : base()
        {
            CallbackPath = new("/saml/acs");

            // SameSite None lets the browser send the correlation cookie on the cross-site POST
            // from the identity provider back to the callback path. The cookie expires after 15
            // minutes and is marked Secure only when the request itself is HTTPS.
            CorrelationCookie = new CookieBuilder
            {
                HttpOnly = true,
                SameSite = SameSiteMode.None,
                SecurePolicy = CookieSecurePolicy.SameAsRequest,
                Expiration = TimeSpan.FromMinutes(15),
                Name = "Saml2pCorrelation"
            };

            Events = new RemoteAuthenticationEvents();
        }

        /// <summary>
        /// This has no default, so it must be set before Validate or GetSamlSpOptions, both of
        /// which dereference it.
        /// </summary>
        public SpOptions ServiceProviderOptions { get; set; }

        /// <summary>
        /// Either this or IdentityProviderMetadataAddress is required. When only the address is
        /// given, PostConfigure builds IdentityProviderConfigurationManager to load IdpOptions from
        /// it.
        /// </summary>
        public IdpOptions IdentityProviderOptions { get; set; }

        public ICollection<string> AllowedIdPs { get; set; }

        public string IdentityProviderMetadataAddress { get; set; }

        /// <summary>
        /// If this is already set, PostConfigure leaves it alone and does not build a manager from
        /// IdentityProviderMetadataAddress.
        /// </summary>
        public IConfigurationManager<IdpOptions> IdentityProviderConfigurationManager { get; set; }

        public int TimeComparisonTolerance { get; set; }

        public bool ForceAuthentication { get; set; }
        
        public string IdPSessionIndexClaimType { get; set; }

        public NameIdPolicy NameIdPolicy { get; set; }

        public RequestedAuthenticationContext RequestedAuthenticationContext { get; set; }
        
        public string Licensee { get; set; }

        public string LicenseKey { get; set; }
        public PathString SignedOutCallbackPath { get; set; }
        public PathString ArtifactResolutionService { get; set; }
        public string SignOutScheme { get; set; }
        public bool AllowIdpInitiatedSso { get; set; }
        public PathString IdPInitiatedSsoCompletionPath { get; set; }

        public bool SkipUnrecognizedRequests { get; set; }

        public bool SkipAuthnContextCheck { get; set; }

        public bool RequireSignedLogoutRequests { get; set; }

        public bool RequireSignedLogoutResponses { get; set; }

        public bool RequireAuthenticatedUserForLogoutRequests { get; set; }
        
        public bool LogSamlMessages { get; set; }

        /// <summary>
        /// Checks run in order and stop at the first failure: base rules, the callback path, the
        /// service provider options and their own checks, then the presence of an identity provider
        /// source. IdpOptions are validated only when given directly, and metadata-loaded options
        /// are not checked here.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            if (!CallbackPath.HasValue)
            {
                throw new ArgumentException(@"Options.CallbackPath must be provided.", nameof(CallbackPath));
            }

            if (ServiceProviderOptions == null)
            {
                throw new ArgumentException(@"Options.ServiceProviderOptions must be provided.", nameof(ServiceProviderOptions));
            }

            ServiceProviderOptions.Validate();

            // Example: null IdentityProviderOptions with an empty IdentityProviderMetadataAddress
            // fails here. A non-empty address with null options passes, and the identity provider
            // checks below are skipped.
            if (IdentityProviderOptions == null && string.IsNullOrEmpty(IdentityProviderMetadataAddress))
            {
                throw new ArgumentException(@"Either Options.IdentityProviderOptions or Options.IdentityProviderMetadataAddress must be provided.", nameof(IdentityProviderOptions) + "/" + nameof(IdentityProviderMetadataAddress));
            }

            IdentityProviderOptions?.Validate();
        }

        /// <summary>
        /// Builds a new SamlSpOptions on every call from the current settings. Three values can
        /// come from the challenge's AuthenticationProperties parameters under the
        /// SamlChallengeProperties keys. ForceAuthentication and AllowedIdPs fall back to these
        /// options when the parameter is missing or null, while the subject has no fallback.
        /// ServiceProviderOptions must be non-null.
        /// </summary>
        internal SamlSpOptions GetSamlSpOptions(AuthenticationProperties authenticationProperties = null)
        {
            // Example: with ForceAuthentication true in the options and a challenge parameter set
            // to false, the bool? read gives false, which is not null, so false wins. With no
            // parameter, or with null properties, true is used.
            return new()
            {
                EntityId = ServiceProviderOptions.EntityId,
                AcsPath = CallbackPath,
                SloPath = SignedOutCallbackPath,
                ArsPath = ArtifactResolutionService,
                AuthenticationRequestsSigned = ServiceProviderOptions.SignAuthenticationRequests,
                SigningCertificate = ServiceProviderOptions.SigningCertificate,
                ValidationCertificates = ServiceProviderOptions.ValidationCertificates,
                EncryptionCertificate = ServiceProviderOptions.EncryptionCertificate,
                RequireEncryptedAssertions = ServiceProviderOptions.RequireEncryptedAssertions,
                MetadataOptions = ServiceProviderOptions.MetadataOptions,
                TimeComparisonTolerance = TimeComparisonTolerance,
                ForceAuthentication = authenticationProperties?.GetParameter<bool?>(SamlChallengeProperties.ForceAuthenticationKey) ?? ForceAuthentication,
                RequestedAuthenticationContext = RequestedAuthenticationContext,
                ProtocolBinding = ProtocolBinding,
                NameIdClaimType = NameIdClaimType,
                RequireSamlMessageDestination = RequireSamlMessageDestination,
                RequireSignedLogoutRequests = RequireSignedLogoutRequests,
                MessageTrustLength = MessageTrustLength,
                RequireSignedLogoutResponses = RequireSignedLogoutResponses,
                RequireAuthenticatedUserForLogoutRequests = RequireAuthenticatedUserForLogoutRequests,
                SignOutScheme = SignOutScheme,
                WantAssertionsSigned = ServiceProviderOptions.WantAssertionsSigned,
                AllowedIdPs = authenticationProperties?.GetParameter<ICollection<string>>(SamlChallengeProperties.AllowedIdPsKey) ?? AllowedIdPs,
                AuthenticationRequestSubject = authenticationProperties?.GetParameter<Microsoft.IdentityModel.Tokens.Saml2.Saml2Subject>(SamlChallengeProperties.SubjectKey),
                NameIdPolicy = NameIdPolicy,
                CspOptions = SamlCspOptions,
                ThrowOnLogoutErrors = ThrowOnLogoutErrors,
                AllowedIdpInitiatedRelayStates = AllowedIdpInitiatedRelayStates,
                ArtifactDeliveryBindingType = ArtifactDeliveryBindingType,
                ArtifactLifeTime = ArtifactLifeTime,
                RequireSignedArtifactResponses = RequireSignedArtifactResponses,
                RequireSignedArtifactResolveRequests = RequireSignedArtifactResolveRequests,
                SigningOptions =  SigningOptions,
                LogSamlMessages = LogSamlMessages,
                SkipAuthnContextCheck = SkipAuthnContextCheck,
                IdPSessionIndexClaimType = IdPSessionIndexClaimType
            };
        }
    }

    /// <summary>
    /// Service provider identity, certificates and metadata settings. They are checked by Validate
    /// and read by GetSamlSpOptions.
    /// </summary>
    public class SpOptions
    {

        public string EntityId { get; set; }

        /// <summary>
        /// Gets or sets the metadata path..
        /// </summary>
        /// <value>
        /// The metadata path.
        /// </value>
        public PathString MetadataPath { get; set; } = new("/saml");

        public bool SignAuthenticationRequests { get; set; }

        /// <summary>
        /// Metadata defaults leave ValidUntilInterval at its default and set a one-hour cache
        /// duration, which XmlConvert writes as the xs:duration string "PT1H".
        /// </summary>
        public ServiceProviderMetadataOptions MetadataOptions { get; set; } = new() { ValidUntilInterval = default, CacheDuration = XmlConvert.ToString(TimeSpan.FromHours(1)) };

        public X509Certificate2 SigningCertificate { get; set; }

        public ICollection<X509Certificate2> ValidationCertificates { get; set; } = new List<X509Certificate2>();

        public X509Certificate2 EncryptionCertificate { get; set; }

        public bool RequireEncryptedAssertions { get; set; }

        public bool WantAssertionsSigned { get; set; }

        /// <summary>
        /// Throws ArgumentException on the first failing rule. A signing certificate is needed only
        /// when requests are signed, and an encryption certificate only when encrypted assertions
        /// are required. Any encryption certificate that is given must carry a private key, even if
        /// encryption is not required.
        /// </summary>
        internal void Validate()
        {
            if (string.IsNullOrWhiteSpace(EntityId))
            {
                throw new ArgumentException("ServiceProviderOptions.EntityId must be provided.", nameof(EntityId));
            }

            if (!MetadataPath.HasValue)
            {
                throw new ArgumentException("ServiceProviderOptions.MetadataPath must be provided.", nameof(MetadataPath));
            }

            if (SignAuthenticationRequests && SigningCertificate == null)
            {
                throw new ArgumentException("ServiceProviderOptions.SigningCertificate must be provided to sign requests", nameof(SigningCertificate));
            }

            if (RequireEncryptedAssertions && EncryptionCertificate == null)
            {
                throw new ArgumentException("ServiceProviderOptions.EncryptionCertificate must be provided.", nameof(EncryptionCertificate));
            }

            if (EncryptionCertificate != null && EncryptionCertificate.HasPrivateKey == false)
            {
                throw new ArgumentException("ServiceProviderOptions.EncryptionCertificate must have a private key", nameof(EncryptionCertificate));
            }
        }
    }

    /// <summary>
    /// Identity provider entity, endpoints and signing certificates, either set directly or
    /// produced by the metadata retriever. The outer Validate calls Validate here only when these
    /// options are set directly.
    /// </summary>
    public class IdpOptions
    {
        public string EntityId { get; set; }

        public SamlEndpoint SingleSignOnEndpoint { get; set; }

        public SamlEndpoint SingleLogoutEndpoint { get; set; }

        private ICollection<X509Certificate2> signingCertificates = new List<X509Certificate2>();

        /// <summary>
        /// The getter never returns null. When the backing field is null it returns a new empty
        /// list each time, so items added to that returned list are not kept.
        /// </summary>
        public ICollection<X509Certificate2> SigningCertificates
        {
            get
            {
                return signingCertificates ?? new List<X509Certificate2>();
            }

            set
            {
                signingCertificates = value;
            }
        }

        public SamlEndpoint ArtifactResolutionEndpoint { get; set; }

        /// <summary>
        /// Example: SigningCertificates set to null reads back as an empty list, so Any() is false
        /// and the check throws. A missing SingleLogoutEndpoint or ArtifactResolutionEndpoint is
        /// allowed, but an ArtifactResolutionEndpoint that is set must use the SOAP binding.
        /// </summary>
        internal void Validate()
        {
            if (string.IsNullOrWhiteSpace(EntityId))
            {
                throw new ArgumentException("IdentityProviderOptions.EntityId must be provided.", nameof(EntityId));
            }

            if (SingleSignOnEndpoint == null)
            {
                throw new ArgumentException("IdentityProviderOptions.SingleSignOnEndpoint must be provided.", nameof(SingleSignOnEndpoint));
            }

            if (SigningCertificates?.Any() != true)
            {
                throw new ArgumentException("IdentityProviderOptions.SigningCertificates must be provided", nameof(SigningCertificates));
            }

            if (ArtifactResolutionEndpoint != null)
            {
                if (ArtifactResolutionEndpoint.BindingType != SamlBindingTypes.Soap)
                {
                    throw new ArgumentException($"{nameof(ArtifactResolutionEndpoint)} uses unsupported binding type. Only the '{SamlBindingTypes.Soap}' binding is supported");
                }
            }
        }
    }

    /// <summary>
    /// Post-configuration for the scheme: it fills in defaults that depend on other settings and
    /// wires up metadata loading. The augmenter may be null. The metadata parser is stored without
    /// a null check and is used only when a configuration manager is built.
    /// </summary>
    public class Saml2pAuthenticationPostConfigureOptions : IPostConfigureOptions<Saml2pAuthenticationOptions>
    {
        private readonly ISamlMetadataParser samlMetadataParser;
        private readonly ISamlPostConfigureOptionsAugmenter optionsAugmenter;

        public Saml2pAuthenticationPostConfigureOptions(ISamlMetadataParser samlMetadataParser, ISamlPostConfigureOptionsAugmenter optionsAugmenter = null)
        {
            this.samlMetadataParser = samlMetadataParser;
            this.optionsAugmenter = optionsAugmenter;
        }

        /// <summary>
        /// The augmenter runs first, so its changes are seen by every default below. The HttpClient
        /// and the sign-out scheme are set only when missing. A configuration manager is built only
        /// when none exists and a metadata address is set; otherwise the method ends after the
        /// defaults.
        /// </summary>
        public void PostConfigure(string name, Saml2pAuthenticationOptions options)
        {
            optionsAugmenter?.AugmentOptions(options);

            if (options.Backchannel == null)
            {
                options.Backchannel = new HttpClient(options.BackchannelHttpHandler ?? new HttpClientHandler());
                options.Backchannel.DefaultRequestHeaders.UserAgent.ParseAdd("CYDETRA Saml2PAuthentication handler");
                options.Backchannel.Timeout = options.BackchannelTimeout;
                // 1024 * 1024 * 10 caps the buffered response body of this client at 10,485,760
                // bytes.
                options.Backchannel.MaxResponseContentBufferSize = 1024 * 1024 * 10;
            }

            // An empty or whitespace SignOutScheme falls back to SignInScheme.
            if (string.IsNullOrWhiteSpace(options.SignOutScheme))
            {
                options.SignOutScheme = options.SignInScheme;
            }

            if (options.IdentityProviderConfigurationManager is null && !string.IsNullOrEmpty(options.IdentityProviderMetadataAddress))
            {
                var minimumRefreshInterval = TimeSpan.FromMinutes(5);
                // Exactly 5 minutes passes, while 4 minutes 59 seconds throws.
                if (options.IdentityProviderMetadataRefreshInterval < minimumRefreshInterval)
                {
                    throw new InvalidOperationException($"The {nameof(options.IdentityProviderMetadataRefreshInterval)} must be more than {minimumRefreshInterval.TotalMinutes} minutes.");
                }

                if (options.IdentityProviderMetadataAddress.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                    || options.IdentityProviderMetadataAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    if (options.IdentityProviderMetadataRequireHttps && !options.IdentityProviderMetadataAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException("The IdentityProviderMetadataAddress must use HTTPS unless disabled for development by setting IdentityProviderMetadataRequireHttps=false.");
                    }

                    options.IdentityProviderConfigurationManager = CreateHttpConfigurationManager(options);
                    return;
                }

                // A value that is not a URL is treated as a file path. A missing file, including a
                // relative path that does not resolve from the current working directory, reaches
                // the exception below.
                if (CheckFileExists(options.IdentityProviderMetadataAddress))
                {
                    options.IdentityProviderConfigurationManager = CreateFileConfigurationManager(options);
                    return;
                }

                throw new InvalidOperationException("The IdentityProviderMetadataAddress must be a http/https URL or a local file that exists on disk.");
            }
        }

        /// <summary>
        /// Creates a manager that fetches metadata through the options' Backchannel and parses it
        /// with IdpOptionsRetriever, honouring RequireValidMetadataSignature. It refreshes on
        /// IdentityProviderMetadataRefreshInterval. Backchannel is already set, because
        /// PostConfigure fills it in earlier.
        /// </summary>
        internal virtual ConfigurationManager<IdpOptions> CreateHttpConfigurationManager(Saml2pAuthenticationOptions options)
        {
            return new ConfigurationManager<IdpOptions>(options.IdentityProviderMetadataAddress,
                new IdpOptionsRetriever(samlMetadataParser, options.RequireValidMetadataSignature) ,new HttpDocumentRetriever(options.Backchannel)
                {
                    RequireHttps = options.IdentityProviderMetadataRequireHttps
                })
            {
                AutomaticRefreshInterval = options.IdentityProviderMetadataRefreshInterval
            };
        }

        internal virtual ConfigurationManager<IdpOptions> CreateFileConfigurationManager(Saml2pAuthenticationOptions options)
        {
            return new ConfigurationManager<IdpOptions>(options.IdentityProviderMetadataAddress, new IdpOptionsRetriever(samlMetadataParser, options.RequireValidMetadataSignature), new FileDocumentRetriever())
                {
                    AutomaticRefreshInterval = options.IdentityProviderMetadataRefreshInterval
                };
        }

        /// <summary>
        /// File.Exists returns false rather than throwing for null, empty or inaccessible paths.
        /// </summary>
        internal virtual bool CheckFileExists(string fileName)
        {
            return File.Exists(fileName);
        }
    }
}
