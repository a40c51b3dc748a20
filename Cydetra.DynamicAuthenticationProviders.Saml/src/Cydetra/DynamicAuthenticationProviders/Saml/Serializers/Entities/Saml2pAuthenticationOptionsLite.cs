/*
 * Converts SAML 2.0 authentication options to and from a flat form that a serializer can store.
 * The constructor copies each setting out of a live Saml2pAuthenticationOptions and turns the
 * identity provider settings into an IdpOptionsLite. ToOptions goes the other way: it starts from
 * a new options object and overwrites only the settings that are non-null here, so anything
 * missing from the stored data keeps its default. Most SAML settings are nullable for that reason,
 * since null means "not stored" rather than false or zero. Saml2pAuthenticationOptionsConverter
 * calls the constructor when writing JSON and ToOptions after reading it.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.DynamicAuthenticationProviders.Serializers.Entities;
using Cydetra.Saml;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers.Entities
{
    public class Saml2pAuthenticationOptionsLite : RemoteAuthenticationOptionsLite
    {
        /// <summary>
        /// Used by serializer.Deserialize, which creates an empty instance and then sets only the
        /// properties found in the JSON, so every absent setting stays null.
        /// </summary>
        public Saml2pAuthenticationOptionsLite()
        {
        }

        /// <summary>
        /// Copies each SAML setting one to one, except the IdP options, which are rebuilt as an
        /// IdpOptionsLite, or left null when the source has none.
        /// </summary>
        public Saml2pAuthenticationOptionsLite(Saml2pAuthenticationOptions options) : base(options)
        {
            ServiceProviderOptions = options.ServiceProviderOptions;
            IdentityProviderOptions = options.IdentityProviderOptions != null 
                ? new IdpOptionsLite 
                {
                    EntityId = options.IdentityProviderOptions.EntityId,
                    SingleSignOnEndpoint = options.IdentityProviderOptions.SingleSignOnEndpoint,
                    SingleLogoutEndpoint = options.IdentityProviderOptions.SingleLogoutEndpoint,
                    ArtifactResolutionEndpoint = options.IdentityProviderOptions.ArtifactResolutionEndpoint,
                    SigningCertificate = options.IdentityProviderOptions.SigningCertificates?.FirstOrDefault(),
                    SigningCertificates = options.IdentityProviderOptions.SigningCertificates
                } 
                : null;
            IdentityProviderMetadataAddress = options.IdentityProviderMetadataAddress;
            IdentityProviderMetadataRefreshInterval = options.IdentityProviderMetadataRefreshInterval;
            IdentityProviderMetadataRequireHttps = options.IdentityProviderMetadataRequireHttps;
            RequireValidMetadataSignature = options.RequireValidMetadataSignature;
            MessageTrustLength = options.MessageTrustLength;
            TimeComparisonTolerance = options.TimeComparisonTolerance;
            ForceAuthentication = options.ForceAuthentication;
            ProtocolBinding = options.ProtocolBinding;
            SignedOutCallbackPath = options.SignedOutCallbackPath;
            NameIdClaimType = options.NameIdClaimType;
            IdPSessionIndexClaimType = options.IdPSessionIndexClaimType;
            IdPInitiatedSsoCompletionPath = options.IdPInitiatedSsoCompletionPath;
            AllowIdpInitiatedSso = options.AllowIdpInitiatedSso;
            SkipUnrecognizedRequests = options.SkipUnrecognizedRequests;            
            RequireSignedLogoutRequests = options.RequireSignedLogoutRequests;
            RequireSignedLogoutResponses = options.RequireSignedLogoutResponses;
            RequireAuthenticatedUserForLogoutRequests = options.RequireAuthenticatedUserForLogoutRequests;
            SignOutScheme = options.SignOutScheme;
            AllowedIdPs = options.AllowedIdPs;
            AllowedIdpInitiatedRelayStates = options.AllowedIdpInitiatedRelayStates;
            ThrowOnLogoutErrors = options.ThrowOnLogoutErrors;
            NameIdPolicy = options.NameIdPolicy;
            SamlCspOptions = options.SamlCspOptions;
            SigningOptions = options.SigningOptions;
            // The obsolete RequireSamlResponseDestination is given the value of
            // RequireSamlMessageDestination, so both appear in the output with one value.
            RequireSamlResponseDestination = options.RequireSamlMessageDestination;
            RequireSamlMessageDestination = options.RequireSamlMessageDestination;
            ArtifactLifeTime = options.ArtifactLifeTime;
            ArtifactDeliveryBindingType = options.ArtifactDeliveryBindingType;
            ArtifactResolutionService = options.ArtifactResolutionService;
            RequireSignedArtifactResponses = options.RequireSignedArtifactResponses;
            RequireSignedArtifactResolveRequests = options.RequireSignedArtifactResolveRequests;
            LogSamlMessages = options.LogSamlMessages;
            SkipAuthnContextCheck = options.SkipAuthnContextCheck;
        }

        public SpOptions ServiceProviderOptions { get; set; }
        public IdpOptionsLite IdentityProviderOptions { get; set; }
        public string IdentityProviderMetadataAddress { get; set; }
        /// <summary>
        /// Nullable types let ToOptions tell a setting absent from stored data from one set to
        /// false, zero or an empty span. For example, a null ForceAuthentication keeps the default,
        /// while false overrides it.
        /// </summary>
        public TimeSpan? IdentityProviderMetadataRefreshInterval { get; set; }
        public bool? IdentityProviderMetadataRequireHttps { get; set; }
        public bool? RequireValidMetadataSignature { get; set; }
        public TimeSpan? MessageTrustLength { get; set; }
        public int? TimeComparisonTolerance { get; set; }
        public bool? ForceAuthentication { get; set; }
        public string ProtocolBinding { get; set; }
        public string NameIdClaimType { get; set; }
        public string IdPSessionIndexClaimType { get; set; }
        public PathString? SignedOutCallbackPath { get; set; }
        public PathString? IdPInitiatedSsoCompletionPath { get; set; }
        public bool? AllowIdpInitiatedSso { get; set; }
        public bool? SkipUnrecognizedRequests { get; set; }
        public bool? RequireSignedLogoutRequests { get; set; }
        public bool? RequireSignedLogoutResponses { get; set; }
        public bool? RequireAuthenticatedUserForLogoutRequests { get; set; }
        public string SignOutScheme { get; set; }
        public ICollection<string> AllowedIdPs { get; set; }
        public ICollection<string> AllowedIdpInitiatedRelayStates { get; set; }
        public bool? ThrowOnLogoutErrors { get; set; }
        public NameIdPolicy NameIdPolicy { get; set; }
        public SamlCspOptions SamlCspOptions { get; set; }
        public string ArtifactDeliveryBindingType { get; set; }
        public TimeSpan? ArtifactLifeTime { get; set; }
        public PathString? ArtifactResolutionService { get; set; }
        public SigningOptions SigningOptions { get; set; }
        public bool? LogSamlMessages { get; set; }
        public bool? SkipAuthnContextCheck { get; set; }
        public bool? RequireSignedArtifactResponses { get; set; }
        public bool? RequireSignedArtifactResolveRequests { get; set; }

        /// <summary>
        /// ToOptions reads this only when RequireSamlMessageDestination has no value.
        /// </summary>
        [Obsolete("Please use RequireSamlMessageDestination")]
        public bool? RequireSamlResponseDestination { get; set; }
        public bool? RequireSamlMessageDestination { get; set; }

        /// <summary>
        /// Builds a fresh Saml2pAuthenticationOptions and layers the stored values on top of it:
        /// each "X ?? options.X" keeps the new object's default when the stored value is null. For
        /// example, if TimeComparisonTolerance is stored as 5 and MessageTrustLength is missing,
        /// the result has a tolerance of 5 and the default trust length.
        /// </summary>
        public Saml2pAuthenticationOptions ToOptions()
        {
            var options = new Saml2pAuthenticationOptions();
            // The base class's ToOptions gets the same instance first, before any SAML-specific
            // field is set here.
            base.ToOptions(options);

            // IdP options are touched only when some were stored. Otherwise whatever the new
            // options object holds for IdentityProviderOptions is left as is.
            if (IdentityProviderOptions != null)
            {
                // Creates an IdpOptions only when the new options object has none, so the
                // per-field fallbacks below always have an object to read from.
                options.IdentityProviderOptions ??= new IdpOptions();
                
                // The entity id and each endpoint fall back to the existing IdP value when the
                // stored one is null.
                options.IdentityProviderOptions.EntityId = IdentityProviderOptions?.EntityId ?? options.IdentityProviderOptions.EntityId;
                options.IdentityProviderOptions.SingleSignOnEndpoint = IdentityProviderOptions?.SingleSignOnEndpoint ?? options.IdentityProviderOptions.SingleSignOnEndpoint;
                options.IdentityProviderOptions.SingleLogoutEndpoint = IdentityProviderOptions?.SingleLogoutEndpoint ?? options.IdentityProviderOptions.SingleLogoutEndpoint;
                options.IdentityProviderOptions.ArtifactResolutionEndpoint = IdentityProviderOptions?.ArtifactResolutionEndpoint ?? options.IdentityProviderOptions.ArtifactResolutionEndpoint;

                // Certificates are replaced only when the single certificate or the list was
                // stored. With neither, the IdP's existing SigningCertificates stay.
                if (IdentityProviderOptions?.SigningCertificate != null || IdentityProviderOptions?.SigningCertificates != null)
                {
                    // When only the single certificate was stored, the list starts empty. For
                    // example, SigningCertificate A with no list gives [A].
                    var certificates = IdentityProviderOptions?.SigningCertificates ?? new List<X509Certificate2>();

                    if (IdentityProviderOptions?.SigningCertificate != null)
                    {
                        // The single certificate is appended only when Contains does not find it:
                        // a list [A] with single B gives [A, B], while single A leaves [A]. The
                        // constructor sets the single certificate to the list's first entry, so
                        // this check is what keeps a written-then-read object from listing that
                        // certificate twice when the two compare equal.
                        if (!certificates.Contains(IdentityProviderOptions?.SigningCertificate))
                        {
                            // When a list was stored, the certificate is added to that same
                            // collection, which then becomes the IdP's list.
                            certificates.Add(IdentityProviderOptions?.SigningCertificate);
                        }
                    }

                    options.IdentityProviderOptions.SigningCertificates = certificates;
                }

            }

            // SP options are merged whether or not any were stored, so the result always has a
            // non-null ServiceProviderOptions. The ?. makes every field keep its default when the
            // stored SpOptions is null.
            options.ServiceProviderOptions ??= new SpOptions();
            options.ServiceProviderOptions.EntityId = ServiceProviderOptions?.EntityId ?? options.ServiceProviderOptions.EntityId;
            options.ServiceProviderOptions.MetadataPath = ServiceProviderOptions?.MetadataPath ?? options.ServiceProviderOptions.MetadataPath;
            options.ServiceProviderOptions.SignAuthenticationRequests = ServiceProviderOptions?.SignAuthenticationRequests ?? options.ServiceProviderOptions.SignAuthenticationRequests;
            options.ServiceProviderOptions.SigningCertificate = ServiceProviderOptions?.SigningCertificate ?? options.ServiceProviderOptions.SigningCertificate;
            options.ServiceProviderOptions.EncryptionCertificate = ServiceProviderOptions?.EncryptionCertificate ?? options.ServiceProviderOptions.EncryptionCertificate;
            options.ServiceProviderOptions.RequireEncryptedAssertions = ServiceProviderOptions?.RequireEncryptedAssertions ?? options.ServiceProviderOptions.RequireEncryptedAssertions;
            options.ServiceProviderOptions.ValidationCertificates = ServiceProviderOptions?.ValidationCertificates ?? options.ServiceProviderOptions.ValidationCertificates;
            options.ServiceProviderOptions.MetadataOptions = ServiceProviderOptions?.MetadataOptions ?? options.ServiceProviderOptions.MetadataOptions;
            options.ServiceProviderOptions.WantAssertionsSigned = ServiceProviderOptions?.WantAssertionsSigned ?? options.ServiceProviderOptions.WantAssertionsSigned;
            
            options.IdentityProviderMetadataAddress = IdentityProviderMetadataAddress ?? options.IdentityProviderMetadataAddress;
            options.IdentityProviderMetadataRefreshInterval = IdentityProviderMetadataRefreshInterval ?? options.IdentityProviderMetadataRefreshInterval;
            options.IdentityProviderMetadataRequireHttps = IdentityProviderMetadataRequireHttps ?? options.IdentityProviderMetadataRequireHttps;
            options.RequireValidMetadataSignature = RequireValidMetadataSignature ?? options.RequireValidMetadataSignature;
            options.MessageTrustLength = MessageTrustLength ?? options.MessageTrustLength;
            options.TimeComparisonTolerance = TimeComparisonTolerance ?? options.TimeComparisonTolerance;
            options.ForceAuthentication = ForceAuthentication ?? options.ForceAuthentication;
            options.ProtocolBinding = ProtocolBinding ?? options.ProtocolBinding;
            options.SignedOutCallbackPath = SignedOutCallbackPath ?? options.SignedOutCallbackPath;
            options.NameIdClaimType = NameIdClaimType ?? options.NameIdClaimType;
            options.IdPSessionIndexClaimType = IdPSessionIndexClaimType ?? options.IdPSessionIndexClaimType;
            options.IdPInitiatedSsoCompletionPath = IdPInitiatedSsoCompletionPath ?? options.IdPInitiatedSsoCompletionPath;
            options.AllowIdpInitiatedSso = AllowIdpInitiatedSso ?? options.AllowIdpInitiatedSso;
            options.SkipUnrecognizedRequests = SkipUnrecognizedRequests ?? options.SkipUnrecognizedRequests;
            options.RequireSignedLogoutRequests = RequireSignedLogoutRequests ?? options.RequireSignedLogoutRequests;
            options.RequireSignedLogoutResponses = RequireSignedLogoutResponses ?? options.RequireSignedLogoutResponses;
            options.RequireAuthenticatedUserForLogoutRequests = RequireAuthenticatedUserForLogoutRequests ?? options.RequireAuthenticatedUserForLogoutRequests;
            options.SignOutScheme = SignOutScheme ?? options.SignOutScheme;
            // Collections are assigned whole: a stored list replaces the default list and is not
            // combined with it.
            options.AllowedIdPs = AllowedIdPs ?? options.AllowedIdPs;
            options.AllowedIdpInitiatedRelayStates = AllowedIdpInitiatedRelayStates ?? options.AllowedIdpInitiatedRelayStates;
            options.ThrowOnLogoutErrors = ThrowOnLogoutErrors ?? options.ThrowOnLogoutErrors;
            options.NameIdPolicy = NameIdPolicy ?? options.NameIdPolicy;
            options.SamlCspOptions = SamlCspOptions ?? options.SamlCspOptions;
            options.SigningOptions = SigningOptions ?? options.SigningOptions;

            // The current name takes precedence over the obsolete one. Message null with Response
            // false gives false, Message true with Response false gives true, and both null keep
            // the default.
            options.RequireSamlMessageDestination = RequireSamlMessageDestination.HasValue
                ? RequireSamlMessageDestination.Value
                : RequireSamlResponseDestination.HasValue
                    ? RequireSamlResponseDestination.Value
                    : options.RequireSamlMessageDestination;

            options.ArtifactLifeTime = ArtifactLifeTime ?? options.ArtifactLifeTime;
            options.ArtifactDeliveryBindingType = ArtifactDeliveryBindingType ?? options.ArtifactDeliveryBindingType;
            options.ArtifactResolutionService = ArtifactResolutionService ?? options.ArtifactResolutionService;
            options.RequireSignedArtifactResponses = RequireSignedArtifactResponses ?? options.RequireSignedArtifactResponses;
            options.RequireSignedArtifactResolveRequests = RequireSignedArtifactResolveRequests ?? options.RequireSignedArtifactResolveRequests;
            options.LogSamlMessages = LogSamlMessages ?? options.LogSamlMessages;
            options.SkipAuthnContextCheck = SkipAuthnContextCheck ?? options.SkipAuthnContextCheck;

            return options;
        }
    }

    /// <summary>
    /// Holds the IdP settings in serializable form. It keeps both the obsolete single certificate
    /// and the collection so that ToOptions can merge them into one list.
    /// </summary>
    public class IdpOptionsLite
    {
        public string EntityId { get; set; }
        public SamlEndpoint SingleSignOnEndpoint { get; set; }
        public SamlEndpoint SingleLogoutEndpoint { get; set; }
        public SamlEndpoint ArtifactResolutionEndpoint { get; set; }

        /// <summary>
        /// ToOptions still reads this: a stored value is added to SigningCertificates if it is not
        /// already present.
        /// </summary>
        [Obsolete("Please use SigningCertificates")]
        public X509Certificate2 SigningCertificate { get; set; }
        public ICollection<X509Certificate2> SigningCertificates { get; set; }
    }
}
