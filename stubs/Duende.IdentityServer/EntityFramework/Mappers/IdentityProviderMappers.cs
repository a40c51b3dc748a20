// Stand-in for IdentityServer's EF mappers between identity provider rows and models.
using System.Text.Json;
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.EntityFramework.Mappers;

/// <summary>
/// Maps identity provider rows to models.
/// </summary>
public static class IdentityProviderMappers
{
    /// <summary>
    /// The row as a model of its type, with its JSON properties as the property bag.
    /// </summary>
    public static IdentityProvider ToModel(this Entities.IdentityProvider entity)
    {
        if (entity == null)
        {
            return null;
        }

        return new IdentityProvider(entity.Type)
        {
            Scheme = entity.Scheme,
            DisplayName = entity.DisplayName,
            Enabled = entity.Enabled,
            Properties = string.IsNullOrWhiteSpace(entity.Properties)
                ? new Dictionary<string, string>()
                : JsonSerializer.Deserialize<Dictionary<string, string>>(entity.Properties)
        };
    }

    /// <summary>
    /// The model as a row, its property bag as JSON.
    /// </summary>
    public static Entities.IdentityProvider ToEntity(this IdentityProvider model)
    {
        if (model == null)
        {
            return null;
        }

        return new Entities.IdentityProvider
        {
            Scheme = model.Scheme,
            DisplayName = model.DisplayName,
            Enabled = model.Enabled,
            Type = model.Type,
            Properties = JsonSerializer.Serialize(model.Properties)
        };
    }
}
