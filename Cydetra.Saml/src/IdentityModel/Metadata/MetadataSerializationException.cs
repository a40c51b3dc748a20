/*
 * Exception for metadata serialization errors, carrying a message and optionally the exception
 * that caused it.
 */
using System;

namespace Cydetra.IdentityModel.Metadata
{
    public class MetadataSerializationException : Exception
    {
        public MetadataSerializationException(string message) : base(message)
        {
        }

        public MetadataSerializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
