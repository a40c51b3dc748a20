using System;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.Saml.EntityFramework.Options;

/// <summary>
/// Container Artifact store configuration options
/// </summary>
public class SamlArtifactStoreOptions
{
    /// <summary>
    /// Default schema used for Identity tables
    /// </summary>
    public string? DefaultSchema { get; set; }
    /// <summary>
    /// User supplied action used to configure Entity Framework database
    /// </summary>
    public Action<DbContextOptionsBuilder> ConfigureDbContext { get; set; } = null!;
}
