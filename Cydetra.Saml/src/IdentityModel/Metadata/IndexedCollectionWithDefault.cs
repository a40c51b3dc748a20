using System.Collections.Generic;

namespace Cydetra.IdentityModel.Metadata
{
    public class IndexedCollectionWithDefault<T> : SortedList<int, T> where T : class, IIndexedEntryWithDefault
    {
        /// <summary>
        /// Values are ordered by index. Picks the first entry with IsDefault true, else the first
        /// one with null, else the first entry. Returns null when empty. Example: 1=false, 2=null,
        /// 3=null gives 2.
        /// </summary>
        public T Default
        {
            get
            {
                T result = default(T);

                foreach (T entry in this.Values)
                {
                    if (entry.IsDefault == true)
                    {
                        return entry;
                    }

                    if (entry.IsDefault == null && result == null)
                    {
                        result = entry;
                    }
                }

                if (result != null)
                    return result;

                if (Count > 0)
                    return this.Values[0];

                return default(T);
            }
        }
    }
}
