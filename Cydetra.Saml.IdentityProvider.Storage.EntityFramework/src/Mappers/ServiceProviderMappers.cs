/*
 * Converts SAML service provider records between the Entity Framework entity shape and the
 * Models.ServiceProvider shape, in both directions. The two public methods copy the scalar
 * settings one to one. Each collection goes to a private overload that builds a new list and turns
 * a null source into an empty one. Certificates are kept in the entity as raw encoded bytes and
 * rebuilt as X509Certificate2 objects on the way back. The claims mapping moves between a
 * dictionary and a list of original/new claim type rows, and a null service provider maps to null
 * either way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities;
using AssertionConsumerService = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.AssertionConsumerService;
using ServiceProvider = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.ServiceProvider;
using SingleLogoutService = Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Entities.SingleLogoutService;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Mappers
{
    public static class ServiceProviderMappers
    {
        /// <summary>
        /// Each collection call below resolves to the private overload for that navigation's
        /// element type, so the four lists and the claims dictionary on the model are never null,
        /// while EncryptionCertificate is null when no bytes are stored.
        /// </summary>
        public static Models.ServiceProvider ToModel(this ServiceProvider entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new Models.ServiceProvider
            {
                EntityId = entity.EntityId,
                RequireSamlMessageDestination = entity.RequireSamlMessageDestination,
                AssertionConsumerServices = entity.AssertionConsumerServices.ToModel(),
                SingleLogoutServices = entity.SingleLogoutServices.ToModel(),
                ArtifactResolutionServices = entity.ArtifactResolutionServices.ToModel(),
                SigningCertificates = entity.SigningCertificates.ToModel(),
                SignAssertions = entity.SignAssertions,
                EncryptAssertions = entity.EncryptAssertions,
                EncryptionCertificate = entity.EncryptionCertificate.ToModel(),
                ClaimsMapping = entity.ClaimsMapping.ToModel(),
                AllowIdpInitiatedSso = entity.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = entity.RequireAuthenticationRequestsSigned,
                ArtifactDeliveryBindingType = entity.ArtifactDeliveryBindingType,
                RequireSignedArtifactResolveRequests = entity.RequireSignedArtifactResolveRequests,
                RequireSignedArtifactResponses = entity.RequireSignedArtifactResponses,
                NameIdentifierFormat = entity.NameIdentifierFormat,
            };
        }

        /// <summary>
        /// Every call creates new entity and child objects. The assertion consumer, logout and
        /// artifact resolution services all come from the same Models.Service shape and are split
        /// into their own entity types by the separately named helpers.
        /// </summary>
        public static ServiceProvider ToEntity(this Models.ServiceProvider model)
        {
            if (model == null)
            {
                return null;
            }

            return new ServiceProvider
            {
                EntityId = model.EntityId,
                RequireSamlMessageDestination = model.RequireSamlMessageDestination,
                AssertionConsumerServices = model.AssertionConsumerServices.ToAcsEntities(),
                SingleLogoutServices = model.SingleLogoutServices.ToSloEntities(),
                ArtifactResolutionServices = model.ArtifactResolutionServices.ToArsEntities(),
                SigningCertificates = model.SigningCertificates.ToEntity(),
                SignAssertions = model.SignAssertions,
                EncryptAssertions = model.EncryptAssertions,
                EncryptionCertificate = model.EncryptionCertificate.ToEntity(),
                ClaimsMapping = model.ClaimsMapping.ToEntity(),
                AllowIdpInitiatedSso = model.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = model.RequireAuthenticationRequestsSigned,
                ArtifactDeliveryBindingType = model.ArtifactDeliveryBindingType,
                RequireSignedArtifactResolveRequests = model.RequireSignedArtifactResolveRequests,
                RequireSignedArtifactResponses = model.RequireSignedArtifactResponses,
                NameIdentifierFormat = model.NameIdentifierFormat
            };
        }


        /// <summary>
        /// Copies the binding, location, index and default flag of each assertion consumer service
        /// into the shared Models.Service shape; the two overloads below do the same for logout and
        /// artifact resolution services.
        /// </summary>
        private static List<Models.Service> ToModel(this IEnumerable<AssertionConsumerService> entities)
        {
            return entities?.Select(x => new Models.Service
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            })
            .ToList() ?? new List<Models.Service>();
        }

        private static List<Models.Service> ToModel(this IEnumerable<Entities.SingleLogoutService> entities)
        {
            return entities?.Select(x => new Models.Service
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            })
            .ToList() ?? new List<Models.Service>();
        }

        private static List<Models.Service> ToModel(this IEnumerable<ArtifactResolutionService> entities)
        {
            return entities?.Select(x => new Models.Service
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            })
            .ToList() ?? new List<Models.Service>();
        }

        /// <summary>
        /// Builds the claim map keyed by OriginalClaimType; two rows with the same original type,
        /// or a null original type, make ToDictionary throw, so that column must stay unique and
        /// non-null per service provider.
        /// </summary>
        private static Dictionary<string, string> ToModel(this IEnumerable<SamlClaimMap> entities)
        {
            return entities?.ToDictionary(x => x.OriginalClaimType, x => x.NewClaimType) ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Null or zero-length bytes mean no certificate and give null; any other bytes go to the
        /// X509Certificate2 constructor, which throws if they are not a readable certificate.
        /// </summary>
        private static X509Certificate2 ToModel(this byte[] entity)
        {
            if (entity == null || entity.Length == 0)
            {
                return null;
            }
            return new X509Certificate2(entity);
        }

        /// <summary>
        /// Rows whose stored bytes are null or empty are dropped rather than kept as null entries,
        /// so three rows with one empty column yield a list of two certificates.
        /// </summary>
        private static List<X509Certificate2> ToModel(this IList<SigningCertificate> entities)
        {
            return entities?.Select(x => x.Certificate.ToModel())
                .Where(x => x != null)
                .ToList() ?? new List<X509Certificate2>();
        }

        /// <summary>
        /// The three reverse helpers take the same parameter type, so they need distinct names,
        /// since C# cannot overload on return type alone.
        /// </summary>
        private static List<AssertionConsumerService> ToAcsEntities(this IEnumerable<Models.Service> models)
        {
            return models?.Select(x => new AssertionConsumerService
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            })
            .ToList() ?? new List<AssertionConsumerService>();
        }


        private static List<SingleLogoutService> ToSloEntities(this IEnumerable<Models.Service> models)
        {
            return models?.Select(x => new SingleLogoutService
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            })
            .ToList() ?? new List<SingleLogoutService>();
        }

        private static List<ArtifactResolutionService> ToArsEntities(this IEnumerable<Models.Service> models)
        {
            return models?.Select(x => new ArtifactResolutionService
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            })
            .ToList() ?? new List<ArtifactResolutionService>();
        }

        /// <summary>
        /// Emits one claim map row per dictionary entry, with the key as original claim type and
        /// the value as new claim type; a null dictionary yields no rows.
        /// </summary>
        private static List<SamlClaimMap> ToEntity(this IDictionary<string, string> models)
        {
            return models?.Select(x => new SamlClaimMap
            {
                OriginalClaimType = x.Key,
                NewClaimType = x.Value
            }).ToList() ?? new List<SamlClaimMap>();
        }

        /// <summary>
        /// Stores only the encoded certificate from GetRawCertData, so a private key attached to
        /// the model certificate is not persisted; null stays null.
        /// </summary>
        private static byte[] ToEntity(this X509Certificate2 model)
        {
            if (model == null)
            {
                return null;
            }

            return model.GetRawCertData();
        }

        /// <summary>
        /// Each list item becomes one row; a null item gives a row with a null Certificate, which
        /// the Where keeps because the row object itself is not null, and which the reading side
        /// later drops.
        /// </summary>
        private static List<SigningCertificate> ToEntity(this IList<X509Certificate2> models)
        {
            return models?.Select(x => new SigningCertificate
                {
                    Certificate = x.ToEntity()
                })
                .Where(x => x != null)
                .ToList() ?? new List<SigningCertificate>();
        }
    }
}
