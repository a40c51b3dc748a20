/*
 * Validates a signed license string made of a Base64 JSON payload and a Base64 signature joined by
 * a dot. Validate delegates to InternalValidate, which first checks the RSA signature against the
 * public key from the certificate store, then deserializes the payload and applies the build-date,
 * audience and expiry rules. Validate then checks the licensee name. The certificate store, clock
 * and build-date source are injected, so time-based rules can be driven from tests.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using System.Text.Json;
using Cydetra.DynamicAuthenticationProviders.Certificate;
using Cydetra.DynamicAuthenticationProviders.License;

namespace Cydetra.Saml.License;

internal class LicenseHandler : ILicenseHandler
{
    private readonly ICertificateStore certStore;
    private readonly ISystemClock systemClock;
    private readonly IBuildDateProvider buildDateProvider;

    /// <summary>
    /// For use by Dependency Injection container
    /// </summary>
    internal LicenseHandler() : this(new EmbeddedCertificateStore(), new SystemClock(), new AssemblyBuildDateProvider())
    { }

    /// <summary>
    /// For Unit Testing Only
    /// </summary>
    internal LicenseHandler(ICertificateStore certStore, ISystemClock systemClock, IBuildDateProvider buildDateProvider)
    {
        this.certStore = certStore ?? throw new ArgumentNullException(nameof(certStore));
        this.systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
        this.buildDateProvider = buildDateProvider ?? throw new ArgumentNullException(nameof(buildDateProvider));
    }

    public LicenseData Validate(string licence, string licensee, LicenseAudience audience)
    {
        var license = InternalValidate(licence, audience);
        // A null Organisation means the license is not tied to one licensee. Otherwise the name
        // must match under an invariant, case-insensitive comparison.
        if (license.Organisation != null && !license.Organisation.Equals(licensee, StringComparison.InvariantCultureIgnoreCase))
        {
            // The license was issued to a particular client
            throw new InvalidLicenseException("Not licensed to " + licensee);
        }

        return license;
    }

    private LicenseData InternalValidate(string licence, LicenseAudience audience)
    {
        // The signature is checked before the payload is read, so an unsigned or altered payload
        // never reaches the date rules.
        if (!Verify(licence))
        {
            throw new InvalidLicenseException("License Invalid");
        }

        var license = InternalRead(licence);
        // A license with no expiry date is perpetual. It is accepted only for builds made within
        // one year of issue.
        if (!license.ExpiryDate.HasValue)
        {
            if (!buildDateProvider.TryGetBuildDate(out var buildDateTime))
            {
                throw new MissingBuildDateException();
            }

            // For example, a license issued and then a build made 13 months later is rejected,
            // while a build made 11 months later passes.
            if (buildDateTime > license.DateIssued.AddYears(1))
            {
                // If license is perpetual, then it must have been issued for the version of the product this code is from
                throw new InvalidLicenseException($"License is not valid for this version of the product, license issued on {license.DateIssued}, version built {buildDateTime} more than 1 year since issue");
            }
        }
        // The audience check runs after the build-date rule, so a perpetual license with the wrong
        // audience and a too-new build reports the version error first.
        if (audience != license.Audience) throw new InvalidAudienceLicenseException();
        // If license is demo then explode when it expires.
        // If the license is Admin then we may continue to allow a period of grace whilst the update is prepared and generated
        if (license.ExpiryDate != null && systemClock.UtcNow >= license.ExpiryDate)
        {
            // Any License that doesn't have an AdminUI audience will not continue after expiry
            if (license.Audience == LicenseAudience.AdminUI)
            {
                // The grace period is two months past expiry. A license that expired one month ago
                // is still in grace, while one that expired three months ago throws.
                license.IsInGracePeriod = license.ExpiryDate.Value.AddMonths(2) > systemClock.UtcNow;
                // Demo licenses never get grace, even with the AdminUI audience.
                if (license.LicenseType == LicenseType.Demo || !license.IsInGracePeriod)
                {
                    throw new LicenseExpiredException();
                }
            }
            else
            {
                throw new LicenseExpiredException();
            }
        }

        return license;
    }

    public bool Verify(string license)
    {
        if (license == null) throw new ArgumentNullException(nameof(license));
        try
        {
            // The key is disposed at the end of each call, so every verification fetches it again
            // from the store.
            using var signingPubKey = certStore.GetPublicKey();
            return signingPubKey.VerifyData(
                GetData(license),
                GetSignature(license),
                HashAlgorithmName.SHA512,
                RSASignaturePadding.Pkcs1);
        }
        catch
        {
            // Any failure, such as bad Base64 or a key that cannot be loaded, is reported as an
            // invalid signature rather than thrown.
            return false;
        }
    }

    public LicenseData Read(string license)
    {
        try
        {
            return InternalRead(license);
        }
        catch (Exception)
        {
            // Read swallows every exception, including the null-argument one, and returns null
            // instead.
            return null;
        }
    }

    public LicenseData InternalRead(string license)
    {
        // This check sits outside the try, so a null license surfaces as ArgumentNullException
        // rather than being wrapped.
        if (license == null) throw new ArgumentNullException(nameof(license));
        try
        {
            return JsonSerializer.Deserialize<LicenseData>(Encoding.UTF8.GetString(GetData(license)));
        }
        catch (Exception ex)
        {
            // Base64, UTF-8 and JSON errors are all wrapped in one exception type.
            throw new FailedToDeserializeLicenseException(ex);
        }
    }

    private byte[] GetSignature(string license)
    {
        // The signature is the text after the last dot. With no dot, both parts are the whole
        // string.
        return Convert.FromBase64String(license.Split('.').Last());
    }
    private byte[] GetData(string license)
    {
        // The payload is the text before the first dot. Any segments in the middle are not read by
        // either part.
        return Convert.FromBase64String(license.Split('.').First());
    }
}
