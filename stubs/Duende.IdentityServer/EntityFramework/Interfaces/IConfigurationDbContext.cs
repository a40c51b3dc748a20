// Stand-in for IdentityServer's EF configuration context (identity providers only) and a context implementing it.
using Microsoft.EntityFrameworkCore;

namespace Duende.IdentityServer.EntityFramework.Interfaces;

/// <summary>
/// The configuration tables the stores read.
/// </summary>
public interface IConfigurationDbContext
{
    DbSet<Entities.IdentityProvider> IdentityProviders { get; set; }
}
