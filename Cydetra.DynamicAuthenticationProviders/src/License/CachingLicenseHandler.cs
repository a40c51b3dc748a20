/*
 * Wraps another ILicenseHandler so that Validate results are kept in a memory cache for just under
 * a day; Verify and Read pass straight through without caching.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;

namespace Cydetra.DynamicAuthenticationProviders.License
{
    internal class CachingLicenseHandler : ILicenseHandler
    {
        static readonly TimeSpan CacheTimeout = new TimeSpan(23, 55, 0); // 23 hours, 55 minutes

        private readonly ILicenseHandler toDecorate;
        private readonly IMemoryCache cache;

        internal CachingLicenseHandler(ILicenseHandler toDecorate, IMemoryCache cache)
        {
            this.toDecorate = toDecorate ?? throw new ArgumentNullException(nameof(toDecorate));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        /// <summary>
        /// Default wiring uses a plain LicenseHandler and a MemoryCache created for this instance
        /// alone.
        /// </summary>
        internal CachingLicenseHandler() : this(new LicenseHandler(), new MemoryCache(new MemoryCacheOptions()))
        {
        }

        public LicenseData Validate(string license, string licensee, LicenseAudience audience)
        {
            return Validate(audience, () => toDecorate.Validate(license, licensee, audience));
        }

        /// <summary>
        /// The cache key is the audience only, so within the timeout a second call for the same
        /// audience returns the cached data even with a different license string or licensee. A
        /// failing validation throws before Set, so failures are not cached and are retried on the
        /// next call.
        /// </summary>
        private LicenseData Validate(LicenseAudience audience, Func<LicenseData> callDecorated)
        {
            if (cache.TryGetValue(audience, out LicenseData result))
            {
                return result;
            }

            result = callDecorated();

            cache.Set(audience, result, CacheTimeout);

            return result;
        }

        public bool Verify(string license)
        {
            return toDecorate.Verify(license);
        }

        public LicenseData Read(string license)
        {
            return toDecorate.Read(license);
        }
    }
}
