using System.Linq;

namespace Cydetra.Saml.EntityFramework.Mappers;

/// <summary>
/// Extension methods for mapping to/from entities/models
/// </summary>
public static class SamlArtifactMappers
{
    /// <summary>
    /// Maps an entity to a model
    /// </summary>
    public static Models.SamlArtifactData? ToModel(this Entities.SamlArtifactData? entity)
    {
        // Null maps to null so a missing row passes straight through to a null result in Get.
        if (entity == null)
        {
            return null;
        }
        // The Key is not copied to the model; it exists only on the entity, where Store assigns it
        // after mapping.
        return new Models.SamlArtifactData
        {
            EntityId = entity.EntityId,
            Message = entity.Message,
            MessageType = entity.MessageType,
            CreationTime = entity.CreationTime,
            Expiration = entity.Expiration,
        };
    }

    /// <summary>
    /// Maps a model to an entity
    /// </summary>
    public static Entities.SamlArtifactData? ToEntity(this Models.SamlArtifactData? model)
    {
        if (model == null)
        {
            return null;
        }
        return new Entities.SamlArtifactData
        {
            EntityId = model.EntityId,
            Message = model.Message,
            MessageType = model.MessageType,
            CreationTime = model.CreationTime,
            Expiration = model.Expiration,
        };
    }}
