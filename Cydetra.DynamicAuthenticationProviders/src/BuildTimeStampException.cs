/*
 * Raised when a build time stamp string cannot be parsed as a date; each constructor passes its
 * arguments straight to Exception.
 */
using System;

namespace Cydetra.DynamicAuthenticationProviders
{
    internal class BuildTimeStampException : Exception
    {
        public BuildTimeStampException()
            : base()
        {
        }

        public BuildTimeStampException(string message)
            : base(message)
        {
        }

        public BuildTimeStampException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
