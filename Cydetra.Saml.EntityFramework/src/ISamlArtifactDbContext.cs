using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Cydetra.Saml.EntityFramework.Entities;

namespace Cydetra.Saml.EntityFramework;

/// <summary>
/// Entity framework DBContext for Saml artifacts
/// </summary>
/// <seealso cref="IDisposable" />
public interface ISamlArtifactDbContext : IDisposable
{
    /// <summary>
    /// Gets or sets the saml artifact.
    /// </summary>
    /// <value>
    /// The saml artifact.
    /// </value>
    DbSet<SamlArtifactData> SamlArtifacts { get; set; }
    /// <summary>
    /// Asynchronously save changes to the database
    /// </summary>
    Task<int> SaveChangesAsync();
}
