/*
 * Builds a SAML entity descriptor from an issuer URI, an optional signing certificate and metadata
 * options. It also gives derived generators a helper that publishes signing keys on a role
 * descriptor. GenerateEntityDescriptor checks its inputs, then fills in the entity ID, cache
 * duration, validity, organization and contacts. AddSigningKeys merges the given certificate with
 * the store's validation keys and adds one signing KeyDescriptor for each distinct certificate.
 */
using System;
using Cydetra.Saml.Configuration;
using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.IdentityModel.Tokens;
using Microsoft.IdentityModel.Xml;

namespace Cydetra.Saml.Generators;

public abstract class BaseMetadataGenerator
{
    public SamlEntityDescriptor GenerateEntityDescriptor(string issuerUri, X509Certificate2 cert, MetadataOptions metadataOptions)
    {
        if (string.IsNullOrWhiteSpace(issuerUri))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(issuerUri));
        }
        
        if (metadataOptions == null) 
        {
            throw new ArgumentNullException(nameof(metadataOptions));
        }   
        
        // CacheDuration falls back to "PT15M", an ISO 8601 duration of fifteen minutes, when the
        // options leave it null.
        var entityDescriptor = new SamlEntityDescriptor()
        {
            EntityId = new EntityId(issuerUri),
            CacheDuration = metadataOptions.CacheDuration ?? "PT15M"
        };

        // With a null certificate no SigningCredentials are assigned and the rest of the
        // descriptor is still built.
        if (cert != null)
        {
            entityDescriptor.SigningCredentials = new X509SigningCredentials(cert);
        }

        // ValidUntil is relative to the moment of generation in UTC, so an interval of 3600 gives
        // a time one hour after now. When no interval is set, ValidUntil is not assigned.
        if (metadataOptions.ValidUntilInterval.HasValue)
        {
            entityDescriptor.ValidUntil = DateTime.UtcNow.AddSeconds(metadataOptions.ValidUntilInterval.Value);
        }

        if (metadataOptions.OrganizationDetails != null)
        {
            entityDescriptor.Organization = new Organization();
            // Name, DisplayName and Url are each added once, tagged with the en-GB culture
            // whatever the actual language of the values.
            entityDescriptor.Organization.Names.Add(new LocalizedName(metadataOptions.OrganizationDetails.Name, new CultureInfo("en-GB")));
            entityDescriptor.Organization.DisplayNames.Add(new LocalizedName(metadataOptions.OrganizationDetails.DisplayName, new CultureInfo("en-GB")));
            entityDescriptor.Organization.Urls.Add(new LocalizedUri(metadataOptions.OrganizationDetails.Url, new CultureInfo("en-GB")));
        }

        if (metadataOptions.ContactDetails != null)
        {
            foreach (var contactDetails in metadataOptions.ContactDetails)
            {
                var contactToAdd = new ContactPerson 
                { 
                    GivenName = contactDetails.GivenName, 
                    Surname = contactDetails.Surname, 
                    Company = contactDetails.Company, 
                    Type = contactDetails.Type 
                };
                // EmailAddresses and TelephoneNumbers are read without a null check, so every
                // configured contact needs both collections set.
                contactDetails.EmailAddresses.ForEach(x => contactToAdd.EmailAddresses.Add(x));
                contactDetails.TelephoneNumbers.ForEach(x => contactToAdd.TelephoneNumbers.Add(x));
                entityDescriptor.Contacts.Add(contactToAdd);
            }
        }
        
        return entityDescriptor;
    }

    /// <summary>
    /// Publishes the signing certificate and every validation certificate for signature checks, so a
    /// partner can follow a key rollover.
    /// </summary>
    protected static async Task AddSigningKeys(RoleDescriptor descriptor, X509Certificate2 signingCertificate, ISamlSigningCertificateStore signingCertificateStore)
    {
        // The current signing certificate, when given, goes first, so it precedes the validation
        // certificates in the published keys.
        var signingCertificates = new List<X509Certificate2>();
        if (signingCertificate != null)
        {
            signingCertificates.Add(signingCertificate);
        }

        foreach (var validationKey in await signingCertificateStore.GetValidationKeys())
        {
            // Keys that are not X509 are skipped, and duplicates are removed by thumbprint. With
            // signing certificate A and a store returning A and B, only A and B are published.
            if (validationKey.Key is Microsoft.IdentityModel.Tokens.X509SecurityKey x509Key && signingCertificates.All(x => x.Thumbprint != x509Key.Certificate.Thumbprint))
            {
                signingCertificates.Add(x509Key.Certificate);
            }
        }

        foreach (var certificate in signingCertificates)
        {
            descriptor.Keys.Add(new KeyDescriptor(new KeyInfo(certificate)) { Use = KeyType.Signing });
        }
    }
}
