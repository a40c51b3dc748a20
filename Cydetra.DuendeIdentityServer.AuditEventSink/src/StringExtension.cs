/*
 * Doubles each brace so text can sit literally in a format string, e.g. "{id}" becomes "{{id}}"; a
 * null value throws.
 */
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink
{
    public static class StringExtension
    {
        public static string SafeForFormatted(this string value)
        {
            return value
                    .Replace("{", "{{")
                    .Replace("}", "}}");
        }
    }
}
