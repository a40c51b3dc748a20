/*
 * Keys each entry by its language, so adding two entries with the same culture throws an
 * ArgumentException.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace Cydetra.IdentityModel.Metadata
{
    public class LocalizedEntryCollection<T> : KeyedCollection<CultureInfo, T> where T : LocalizedEntry
    {
        protected override CultureInfo GetKeyForItem(T item)
        {
            return item.Language;
        }
    }
}
