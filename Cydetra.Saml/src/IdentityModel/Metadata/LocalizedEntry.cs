/*
 * Base for metadata values tagged with a language, which is fixed at construction.
 */
using System.Globalization;

namespace Cydetra.IdentityModel.Metadata
{
    public abstract class LocalizedEntry
    {
        public CultureInfo Language { get; }

        protected LocalizedEntry(CultureInfo language)
        {
            Language = language;
        }
    }
}
