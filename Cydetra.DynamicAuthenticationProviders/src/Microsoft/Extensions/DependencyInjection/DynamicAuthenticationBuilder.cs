/*
 * Carries the service collection between the chained registration extension methods; a null
 * collection is rejected at construction.
 */
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public class DynamicAuthenticationBuilder : IDynamicAuthenticationBuilder
    {
        public DynamicAuthenticationBuilder(IServiceCollection services)
        {
            this.Services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public IServiceCollection Services { get; }
    }
}
