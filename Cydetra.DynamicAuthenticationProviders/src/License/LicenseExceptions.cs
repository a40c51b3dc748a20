/*
 * Exception types raised during license validation. The expired, wrong-audience and
 * missing-build-date cases derive from InvalidLicenseException, so one catch of that type handles
 * them. FailedToDeserializeLicenseException derives from Exception directly and escapes such a
 * catch.
 */
using System;

namespace Cydetra.DynamicAuthenticationProviders.License
{
    /// <summary>
    /// Allow users to catch all license issues
    /// </summary>
    public class InvalidLicenseException : Exception
    {
        /// <summary>
        /// Constructors are internal, so only this assembly can raise it, while outside code can
        /// still catch it.
        /// </summary>
        internal InvalidLicenseException() : base()
        {
        }

        internal InvalidLicenseException(string message) : base(message)
        {
        }

        internal InvalidLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Holds, as its inner exception, whatever the Base64 decode or the JSON parse threw.
    /// </summary>
    internal class FailedToDeserializeLicenseException : Exception
    {
        public FailedToDeserializeLicenseException(Exception innerException) : base("Failed to deserialize license", innerException)
        {
        }
    }

    internal class InvalidAudienceLicenseException : InvalidLicenseException
    {
        public InvalidAudienceLicenseException() : base("Audience is invalid for this license")
        {
        }
    }

    internal class LicenseExpiredException : InvalidLicenseException
    {
        public LicenseExpiredException() : base("License has expired")
        {
        }
    }

    internal class MissingBuildDateException : InvalidLicenseException
    {
        public MissingBuildDateException() : base("Could not find a build date on the component for non-expiring license")
        {
        }
    }
}
