/*
 * Holds the store's settings: a default schema name and the callback that configures the DbContext
 * options.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace Cydetra.Saml.IdentityProvider.Storage.EntityFramework.Options
{
    public class SamlConfigurationStoreOptions
    {
        public string DefaultSchema { get; set; }

        public Action<DbContextOptionsBuilder> ConfigureDbContext { get; set; }
    }
}
