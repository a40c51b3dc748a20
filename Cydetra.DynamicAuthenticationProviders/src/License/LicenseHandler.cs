/*
 * Checks a license string of the form data.signature, where both parts are Base64. The signature
 * is verified with the RSA public key from the certificate store, then the data part is parsed as
 * JSON into LicenseData. Validate then applies its rules in order: a build-date window for
 * licenses with no expiry, the audience match, expiry with a grace period for the admin UI, and
 * finally an optional organisation match. Validate reports each failure as an exception, while
 * Verify and Read return false or null instead.
 */
using Cydetra.DynamicAuthenticationProviders.Certificate;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Cydetra.DynamicAuthenticationProviders.License
{
    internal class LicenseHandler : ILicenseHandler
    {
        private readonly ICertificateStore certStore;
        private readonly ISystemClock systemClock;
        private readonly IBuildDateProvider buildDateProvider;

        internal LicenseHandler() : this(new EmbeddedCertificateStore(), new SystemClock(), new AssemblyBuildDateProvider())
        {
        }

        internal LicenseHandler(ICertificateStore certStore, ISystemClock systemClock, IBuildDateProvider buildDateProvider)
        {
            this.certStore = certStore ?? throw new ArgumentNullException(nameof(certStore));
            this.systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
            this.buildDateProvider = buildDateProvider ?? throw new ArgumentNullException(nameof(buildDateProvider));
        }

        public LicenseData Validate(string licence, string licensee, LicenseAudience audience)
        {
            // InternalValidate runs first, so the organisation check only sees licenses that
            // passed the signature, date and audience checks.
            LicenseData licenceData = this.InternalValidate(licence, audience);

            // Optional
            if (licenceData.Organisation != null && !licenceData.Organisation.Equals(licensee, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new InvalidLicenseException("Not licensed to " + licensee);
            }

            return licenceData;
        }

        private LicenseData InternalValidate(string licence, LicenseAudience audience)
        {
            // The signature is checked before parsing, so altered data is rejected before any of
            // its fields are read.
            if (!this.Verify(licence))
            {
                throw new InvalidLicenseException("License Invalid");
            }

            // Deserialize license
            LicenseData licenceData = this.InternalRead(licence);

            // Expiry Date set, then license is considered time locked, no need to check build date then
            if (licenceData.ExpiryDate is null)
            {
                if (!this.buildDateProvider.TryGetBuildDate(out DateTime buildDate))
                {
                    throw new MissingBuildDateException();
                }

                // Inclusive at one year: a build exactly one year after issue passes, while a
                // build thirteen months after issue throws.
                if (buildDate > licenceData.DateIssued.AddYears(1))
                {
                    throw new InvalidLicenseException($"License is not valid for this version of the product, license issued on {licenceData.DateIssued}, version built {buildDate} more than 1 year since issue");
                }
            }

            // The audience must match exactly, whatever the expiry.
            if (audience != licenceData.Audience)
            {
                throw new InvalidAudienceLicenseException();
            }

            // With a null ExpiryDate the lifted comparison is false, so licenses without expiry
            // skip this block; the exact expiry instant already counts as expired.
            if (this.systemClock.UtcNow >= licenceData.ExpiryDate)
            {
                if (licenceData.Audience == LicenseAudience.AdminUI)
                {
                    // Grace runs two calendar months past expiry; for example, a license that
                    // expired one month ago is still in grace, but a demo license throws
                    // regardless.
                    licenceData.IsInGracePeriod = (licenceData.ExpiryDate.Value.AddMonths(2)) > this.systemClock.UtcNow;

                    if (licenceData.LicenseType == LicenseType.Demo || !licenceData.IsInGracePeriod)
                    {
                        throw new LicenseExpiredException();
                    }
                }
                else
                {
                    throw new LicenseExpiredException();
                }
            }

            return licenceData;
        }

        /// <summary>
        /// A null license throws; any other failure inside, such as bad Base64 or a key error,
        /// returns false instead of an exception.
        /// </summary>
        public bool Verify(string license)
        {
            if (license is null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            try
            {
                using (RSA publicKey = this.certStore.GetPublicKey())
                {
                    byte[] bytes = this.GetData(license);
                    byte[] signature = this.GetSignature(license);

                    bool verified = publicKey.VerifyData(bytes, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
                    return verified;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null on any failure, including a null license, and does no signature check, so
        /// the data returned has not been verified.
        /// </summary>
        public LicenseData Read(string license)
        {
            try
            {
                return this.InternalRead(license);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The null check sits outside the try, so ArgumentNullException reaches the caller
        /// unwrapped.
        /// </summary>
        public LicenseData InternalRead(string license)
        {
            if (license is null)
            {
                throw new ArgumentNullException(nameof(license));
            }

            try
            {
                LicenseData licenceData = JsonSerializer.Deserialize<LicenseData>(Encoding.UTF8.GetString(this.GetData(license)));
                return licenceData;
            }
            catch (Exception e)
            {
                throw new FailedToDeserializeLicenseException(e);
            }
        }

        private byte[] GetSignature(string license)
        {
            // Takes everything after the last dot; for "a.b.c" the signature is "c", and with no
            // dot both parts are the whole string.
            string signature = license.Split('.').Last();
            byte[] bytes = Convert.FromBase64String(signature);
            return bytes;
        }

        private byte[] GetData(string license)
        {
            // Takes everything before the first dot, so for "a.b.c" the data is "a" and middle
            // segments are ignored.
            string data = license.Split('.').First();
            byte[] bytes = Convert.FromBase64String(data);
            return bytes;
        }
    }
}
