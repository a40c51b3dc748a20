/*
 * A URI paired with its language. Neither can change after construction, and neither is
 * null-checked.
 */
using System;
using System.Globalization;

namespace Cydetra.IdentityModel.Metadata
{
    public class LocalizedUri : LocalizedEntry
    {
        public Uri Uri { get; }

        public LocalizedUri(Uri uri, CultureInfo language) : base(language)
        {
            Uri = uri;
        }
    }
}
