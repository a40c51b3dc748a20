using Microsoft.AspNetCore.Builder;

using Cydetra.Saml.Hosting;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Configuration
{
    /// <summary>
    /// Extension methods to add the IdentityServerSaml middleware to our pipeline.
    /// </summary>
    public static class IdentityServerSamlApplicationBuilderExtensions
    {
        /// <summary>
        /// Adds the IdentityServer SAML middleware.
        /// </summary>
        /// <param name="app">The application.</param>
        public static IApplicationBuilder UseIdentityServerSamlPlugin(this IApplicationBuilder app)
        {
            // Startup validation runs before the middleware is added, so a validation failure
            // stops pipeline setup. Without a registered validator, the check is skipped.
            app.Validate();
            app.UseMiddleware<IdentityServerSamlMiddleware>();
            return app;
        }

        /// <summary>
        /// Calls the startup configuration validator on the specified application.
        /// </summary>
        internal static void Validate(this IApplicationBuilder app)
        {
            var validator = app.ApplicationServices.GetService(typeof(ISamlStartupValidator)) as ISamlStartupValidator;
            if (validator == null)
            {
                return;
            }

            // The validator runs synchronously because pipeline configuration is not async. Its
            // exceptions propagate to the caller.
            validator.Validate(app.ApplicationServices).GetAwaiter().GetResult();
        }
    }
}
