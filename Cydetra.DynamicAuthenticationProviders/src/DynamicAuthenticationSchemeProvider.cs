/*
 * Extends ASP.NET Core's scheme provider so that schemes held in an IAuthenticationSchemeStore are
 * offered alongside the locally registered ones. Each public lookup first validates the product
 * license from the configured options, then merges local and stored schemes and asks the options
 * monitor service to load options for the stored ones. Any scheme whose loading fails with
 * FailedToLoadAllSchemesException is dropped by name from the result.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Exceptions;
using Cydetra.DynamicAuthenticationProviders.Services;
using Cydetra.DynamicAuthenticationProviders.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydetra.DynamicAuthenticationProviders
{
    public class DynamicAuthenticationSchemeProvider : AuthenticationSchemeProvider
    {
        private readonly IOptions<DynamicAuthenticationSchemeOptions> dynamicAuthOptions;
        private readonly IAuthenticationSchemeStore dynamicSchemes;
        private readonly IOptionsMonitorService optionsMonitorUpdater;

        public DynamicAuthenticationSchemeProvider(IOptions<AuthenticationOptions> options,
                                                   IOptions<DynamicAuthenticationSchemeOptions> dynamicAuthOptions,
                                                   IAuthenticationSchemeStore dynamicSchemes,
                                                   IOptionsMonitorService optionsMonitorUpdater) : base(options)
        {
            this.dynamicAuthOptions = dynamicAuthOptions ?? throw new ArgumentNullException(nameof(dynamicAuthOptions));
            this.dynamicSchemes = dynamicSchemes ?? throw new ArgumentNullException(nameof(dynamicSchemes));
            this.optionsMonitorUpdater = optionsMonitorUpdater ?? throw new ArgumentNullException(nameof(optionsMonitorUpdater));
        }

        public async override Task<IEnumerable<AuthenticationScheme>> GetAllSchemesAsync()
        {
            // Runs before any lookup, so an invalid or expired license surfaces as an exception
            // from every scheme query, not as an empty result.
            this.CheckLicense();

            IEnumerable<AuthenticationScheme> localSchemes = await base.GetAllSchemesAsync();
            List<DynamicAuthenticationScheme> dynamicSchemesList = (await this.dynamicSchemes.GetAllSchemes()).ToList();

            List<AuthenticationScheme> allSchemes = new List<AuthenticationScheme>();
            allSchemes.AddRange(localSchemes);
            // Local schemes come first; a stored scheme sharing a local scheme's name is appended
            // as well, not merged.
            allSchemes.AddRange(dynamicSchemesList);

            // Options are loaded for the full stored list before the merged list is returned.
            return await TryLoadSchemes(allSchemes, dynamicSchemesList);
        }

        public async override Task<AuthenticationScheme> GetSchemeAsync(string name)
        {
            this.CheckLicense();

            AuthenticationScheme scheme = await base.GetSchemeAsync(name);

            // Local registrations win: the store is queried only when the base provider has no
            // scheme by this name.
            if (scheme is null)
            {
                DynamicAuthenticationScheme dynamicScheme = await this.dynamicSchemes.GetScheme(name);

                if (dynamicScheme != null)
                {
                    try
                    {
                        // The stored scheme is returned only once its options have loaded; if
                        // loading throws FailedToLoadAllSchemesException, scheme stays null, as
                        // for an unknown name.
                        await optionsMonitorUpdater.LoadSchemes(new List<DynamicAuthenticationScheme>() { dynamicScheme });
                        scheme = dynamicScheme;
                    }
                    catch (FailedToLoadAllSchemesException)
                    {
                        // nothing to be done here, the scheme is invalid but the service.GetAllSchemes will handle providing
                        // info about invalid schemes.
                    }

                }
            }

            return scheme;
        }

        public async override Task<IEnumerable<AuthenticationScheme>> GetRequestHandlerSchemesAsync()
        {
            this.CheckLicense();

            List<AuthenticationScheme> localSchemes = (await base.GetRequestHandlerSchemesAsync()).ToList();
            List<DynamicAuthenticationScheme> dynamicSchemesList = (await this.dynamicSchemes.GetAllSchemes()).ToList();

            // Only stored schemes whose handler type implements IAuthenticationRequestHandler are
            // added here.
            var handlerSchemes = dynamicSchemesList
                                                .Where(x => typeof(IAuthenticationRequestHandler).IsAssignableFrom(x.HandlerType))
                                                .Cast<AuthenticationScheme>()
                                                .ToList();

            List<AuthenticationScheme> allSchemes = new List<AuthenticationScheme>();
            allSchemes.AddRange(localSchemes);
            allSchemes.AddRange(handlerSchemes);

            // Options are still loaded for every stored scheme, not just the request handlers, and
            // a failure on any of them removes that name from the result.
            return await TryLoadSchemes(allSchemes, dynamicSchemesList);
        }

        /// <summary>
        /// Returns allSchemes unchanged when loading succeeds. Any exception other than
        /// FailedToLoadAllSchemesException propagates to the caller.
        /// </summary>
        internal async Task<IEnumerable<AuthenticationScheme>> TryLoadSchemes(List<AuthenticationScheme> allSchemes, List<DynamicAuthenticationScheme> dynamicSchemes)
        {
            try
            {
                await this.optionsMonitorUpdater.LoadSchemes(dynamicSchemes);
            }
            catch(FailedToLoadAllSchemesException e)
            {
                var invalidSchemes = e.InvalidSchemes.Select(x => x.Name).ToList();
                // Filters by name, so a local scheme sharing an invalid scheme's name is removed
                // too. For example, with "a", "b" and "c" present and "b" reported invalid, the
                // result is "a", "c".
                allSchemes = allSchemes.Where(x => !invalidSchemes.Contains(x.Name)).ToList();
            }

            return allSchemes;
        }

        private void CheckLicense()
        {
            // A fresh LicenseHandler, with its default certificate store, clock and build date
            // provider, is built on every call. It checks the key and licensee from the options
            // against the DynamicAuth audience, and any license exception propagates.
            var licensing = new License.LicenseHandler();

            licensing.Validate(this.dynamicAuthOptions.Value.LicenseKey, this.dynamicAuthOptions.Value.Licensee, License.LicenseAudience.DynamicAuth);
        }
    }
}
