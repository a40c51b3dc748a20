/*
 * Raised when no build time stamp attribute is found, with a fixed message saying license
 * validation cannot complete.
 */
using System;

namespace Cydetra.DynamicAuthenticationProviders
{
    internal class MissingBuildTimeStampException : Exception
    {
        public MissingBuildTimeStampException() : base("Build Time Stamp is missing, license validation can not complete")
        {
        }
    }
}
