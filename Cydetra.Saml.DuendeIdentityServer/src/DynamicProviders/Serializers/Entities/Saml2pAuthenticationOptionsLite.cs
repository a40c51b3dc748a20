using System;
using System.Collections.Generic;
using Cydetra.AspNetCore.Authentication.Saml2p;
using System.Linq;
using Cydetra.Saml.Models;
using Cydetra.Saml.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authentication;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;

/// <summary>
/// IdP config serialization
/// </summary>
public class Saml2pAuthenticationOptionsLite : RemoteAuthenticationOptionsLite
{
    /// <summary>
    /// ctor
    /// </summary>
    public Saml2pAuthenticationOptionsLite()
    {
    }

    /// <summary>
    /// ctor
    /// </summary>
    public Saml2pAuthenticationOptionsLite(Saml2pAuthenticationOptions options) : base(options)
    {
        // The settings object is shared by reference, so changes to it after this constructor runs
        // show up in this copy too.
        ServiceProviderOptions = options.ServiceProviderOptions;
        if (options.IdentityProviderOptions != null)
        {
            // Only the scalar endpoints and the certificates are copied. An absent IdP block stays
            // null, so ToOptions leaves the target's IdP settings untouched.
            IdentityProviderOptions = new IdpOptionsLite
            {
                EntityId = options.IdentityProviderOptions.EntityId,
                SingleSignOnEndpoint = options.IdentityProviderOptions.SingleSignOnEndpoint,
                SingleLogoutEndpoint = options.IdentityProviderOptions.SingleLogoutEndpoint,
                ArtifactResolutionEndpoint = options.IdentityProviderOptions.ArtifactResolutionEndpoint,
                SigningCertificate = options.IdentityProviderOptions.SigningCertificates?.FirstOrDefault(),
                SigningCertificates = options.IdentityProviderOptions.SigningCertificates
            };
        }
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
        // Both destination flags come from the same source. Stored data written by either property
        // name then round-trips to the same value.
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

    /// <summary>
    /// SP configuration
    /// </summary>
    public SpOptions ServiceProviderOptions { get; set; }

    /// <summary>
    /// IdP configuration
    /// </summary>
    public IdpOptionsLite IdentityProviderOptions { get; set; }

    /// <summary>
    /// Indicates the location of the IdP metadata.
    /// </summary>
    public string IdentityProviderMetadataAddress { get; set; }

    /// <summary>
    /// The amount of time to wait before checking IdP metadata for updates.
    /// Default: 7 days
    /// </summary>
    public TimeSpan? IdentityProviderMetadataRefreshInterval
    {
        get;
        set;
    }

    /// <summary>
    /// Controls whether we trust the location of IdP metadata.
    /// Default: True
    /// </summary>
    public bool? IdentityProviderMetadataRequireHttps
    {
        get;
        set;
    }

    /// <summary>
    /// Whether to require received IdP metadata to be signed using the SigningCertificate.
    /// Default: True
    /// </summary>
    public bool? RequireValidMetadataSignature
    {
        get;
        set;
    }

    /// <summary>
    /// The amount of tolerance to allow when checking message delivery time, to account for clock drift.
    /// Default: 0
    /// </summary>
    public TimeSpan? MessageTrustLength
    {
        get;
        set;
    }

    /// <summary>
    /// The amount of tolerance to allow when comparing NotBefore and NotOnOrAfter times, to account for clock drift.
    /// </summary>
    public int? TimeComparisonTolerance
    {
        get;
        set;
    }

    /// <summary>
    /// Default: false
    /// </summary>
    public bool? ForceAuthentication
    {
        get;
        set;
    }

    /// <summary>
    /// The SAML2 binding protocol to use for outgoing messages to the IdP.
    /// After verifying the signature of an approved message, the SSO middleware expects the incoming binding protocol to coincide with this setting.
    /// <ul>
    /// <li>
    /// <a href="http://docs.oasis-open.org/security/saml/v2.0/saml-bindings-2.0-os.pdf">http://docs.oasis-open.org/security/saml/v2.0/saml-bindings-2.0-os.pdf</a>
    /// </li>
    /// <li>
    /// <a href="http://docs.oasis-open.org/security/saml/v2.0/saml-profiles-2.0-os.pdf">http://docs.oasis-open.org/security/saml/v2.0/saml-profiles-2.0-os.pdf</a>
    /// </li>
    /// </ul>
    /// Defaults to <see cref="SamlConstants.BindingUris.HttpRedirect"/>.
    /// </summary>
    public string ProtocolBinding
    {
        get;
        set;
    }

    /// <summary>
    /// Provides a value to use as the ClaimType for the NameIdentifier in the SAML SPSSODescriptor.
    /// Default: SAML2-NameID
    /// </summary>
    public string NameIdClaimType
    {
        get;
        set;
    }

    /// <summary>
    /// Provides a value to use as the ClaimType for the SessionIndex in the SAML SPSSODescriptor.
    /// Default: SAML2-SessionIndex
    /// </summary>
    public string IdPSessionIndexClaimType
    {
        get;
        set;
    }

    /// <summary>
    /// The request path where SAML SPSSODescriptor received. Default is "/Saml2p/SignOut-Callback".
    /// </summary>
    public PathString? SignedOutCallbackPath
    {
        get;
        set;
    }

    /// <summary>
    /// The path where unsolicited Idp responses will be redirected to complete sign in.
    /// </summary>
    public PathString? IdPInitiatedSsoCompletionPath
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether responses should be accepted if no client is waiting for them
    /// </summary>
    public bool? AllowIdpInitiatedSso
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether the SAML handler should pass unrecognized message types to the next authentication middleware
    /// </summary>
    public bool? SkipUnrecognizedRequests
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether message destination checking is to be enforced when outbound messages are created and inbound messages are consumed
    /// </summary>
    [Obsolete("Please use RequireSamlMessageDestination")]
    public bool? RequireSamlResponseDestination
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether message destination checking is to be enforced when outbound messages are created and inbound messages are consumed
    /// </summary>
    public bool? RequireSamlMessageDestination
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether inbound logout requests should be signed and validated
    /// </summary>
    public bool? RequireSignedLogoutRequests
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether inbound logout responses should be signed and validated
    /// </summary>
    public bool? RequireSignedLogoutResponses
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether an authenticated user should be present on inbound logout requests
    /// </summary>
    public bool? RequireAuthenticatedUserForLogoutRequests
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether inbound artifact responses should be signed and validated
    /// </summary>
    public bool? RequireSignedArtifactResponses
    {
        get;
        set;
    }

    /// <summary>
    /// Determines whether inbound artifact resolve requests should be signed and validated
    /// </summary>
    public bool? RequireSignedArtifactResolveRequests
    {
        get;
        set;
    }

    /// <summary>
    /// The scheme name which overrides SignOutScheme in Saml2pSignOutHandler.
    /// </summary>
    public string SignOutScheme
    {
        get;
        set;
    }

    /// <summary>
    /// Which IdP is approved to handle identity verification. Default: Empty
    /// </summary>
    public ICollection<string> AllowedIdPs
    {
        get;
        set;
    }

    /// <summary>
    /// Which relay states are approved for identity verification.
    /// </summary>
    public ICollection<string> AllowedIdpInitiatedRelayStates
    {
        get;
        set;
    }

    /// <summary>
    /// The property to control whether exceptions should be thrown. Default: true.
    /// </summary>
    public bool? ThrowOnLogoutErrors
    {
        get;
        set;
    }

    /// <summary>
    /// NameIdPolicy specifies restrictions on the name identifier that may be used to represent the subject.
    /// </summary>
    public NameIdPolicy NameIdPolicy
    {
        get;
        set;
    }
    
    /// <summary>
    /// The SAML2 SPSSODescriptor CSP options of SAML2 client
    /// </summary>
    public SamlCspOptions SamlCspOptions { get; set; }

    /// <summary>
    /// Specifies the ArtifactResolution Binding to use when exchanging artifacts.
    /// Defaults to <see cref="SamlConstants.BindingUris.Soap"/>.
    /// </summary>
    public string ArtifactDeliveryBindingType
    {
        get;
        set;
    }

    /// <summary>
    /// Specifies the ArtifactResolution period.
    /// Default: 5 minutes
    /// </summary>
    public TimeSpan? ArtifactLifeTime
    {
        get;
        set;
    }

    /// <summary>
    /// Specifies the location of the ArtifactResolution service used when exchanging artifacts.
    /// </summary>
    public PathString? ArtifactResolutionService
    {
        get;
        set;
    }

    /// <summary>
    /// Specifies the signing algorithms to use on this SP.
    /// </summary>
    public SigningOptions SigningOptions
    {
        get;
        set;
    }

    /// <summary>
    /// The flag to indicate should log SAML messages. 
    /// </summary>
    public bool? LogSamlMessages
    {
        get;
        set;
    }

    /// <summary>
    /// The flag to indicate should skip Authentication Context Validation.
    /// </summary>
    public bool? SkipAuthnContextCheck
    {
        get;
        set;
    }

    /// <summary>
    /// Copy to SAML2 options
    /// </summary>
    public Saml2pAuthenticationOptions ToOptions(Saml2pAuthenticationOptions options = null)
    {
        // Every nullable member is an overlay. A null here means "keep the target's current
        // value", so a partial record can be applied over defaults. It can also be applied over
        // options that were already configured.
        options ??= new Saml2pAuthenticationOptions();

        // The base settings are copied first so that the SAML-specific values below can override
        // anything they share with them.
        base.ToOptions(options);

        if (IdentityProviderOptions != null)
        {
            // The target's IdP block is created only when stored data has one. Existing endpoint
            // values survive wherever the stored field is null.
            options.IdentityProviderOptions ??= new IdpOptions();
            options.IdentityProviderOptions.EntityId = IdentityProviderOptions?.EntityId ?? options.IdentityProviderOptions.EntityId;
            options.IdentityProviderOptions.SingleSignOnEndpoint = IdentityProviderOptions?.SingleSignOnEndpoint ?? options.IdentityProviderOptions.SingleSignOnEndpoint;
            options.IdentityProviderOptions.SingleLogoutEndpoint = IdentityProviderOptions?.SingleLogoutEndpoint ?? options.IdentityProviderOptions.SingleLogoutEndpoint;
            options.IdentityProviderOptions.ArtifactResolutionEndpoint = IdentityProviderOptions?.ArtifactResolutionEndpoint ?? options.IdentityProviderOptions.ArtifactResolutionEndpoint;
            // The certificate list is replaced only when the stored data names at least one
            // certificate. With neither certificate set, the target keeps its own list.
            if (IdentityProviderOptions?.SigningCertificate != null || IdentityProviderOptions?.SigningCertificates != null)
            {
                // When the stored list exists, it is modified in place and then handed to the
                // options. The options and this object then share one list. Example: with
                // SigningCertificates holding [A] and SigningCertificate B, the result is [A, B].
                // With SigningCertificate A, the result stays [A].
                var certificates = IdentityProviderOptions?.SigningCertificates ?? [];
                if (IdentityProviderOptions?.SigningCertificate != null)
                {
                    if (!certificates.Contains(IdentityProviderOptions?.SigningCertificate))
                    {
                        certificates.Add(IdentityProviderOptions?.SigningCertificate);
                    }
                }
                options.IdentityProviderOptions.SigningCertificates = certificates;
            }
        }

        // The SP block is always ensured, even when the stored SP settings are null. In that case
        // every field falls back to the target's existing value.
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
        // A stored empty collection is not null, so it replaces the target's list rather than
        // falling back to it.
        options.AllowedIdPs = AllowedIdPs ?? options.AllowedIdPs;
        options.AllowedIdpInitiatedRelayStates = AllowedIdpInitiatedRelayStates ?? options.AllowedIdpInitiatedRelayStates;
        options.ThrowOnLogoutErrors = ThrowOnLogoutErrors ?? options.ThrowOnLogoutErrors;
        options.NameIdPolicy = NameIdPolicy ?? options.NameIdPolicy;
        options.SamlCspOptions = SamlCspOptions ?? options.SamlCspOptions;
        options.SigningOptions = SigningOptions ?? options.SigningOptions;
        // The current property wins over the obsolete one. If both are null, the target keeps its
        // existing setting.
        if (RequireSamlMessageDestination != null)
        {
            options.RequireSamlMessageDestination = RequireSamlMessageDestination.Value;
        }
        else if (RequireSamlResponseDestination != null)
        {
            // Use obsoleted property
            options.RequireSamlMessageDestination = RequireSamlResponseDestination.Value;
        }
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
