/*
 * Turns key/StringValues pairs into a NameValueCollection holding only the first value of each
 * key; both overloads behave alike and return null for null input.
 */
#nullable  disable

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Extensions.Primitives;

namespace Cydetra.Saml.Services
{
    public class SamlNameValueCollectionConverter : ISamlNameValueCollectionConverter
    {
        public NameValueCollection Convert(Dictionary<string, StringValues> collection)
        {
            if (collection == null) return null;

            var nvc = new NameValueCollection();
            foreach (var item in collection)
            {
                // Later values for a key are dropped, and a key with no values makes First throw
                // InvalidOperationException.
                nvc.Add(item.Key, item.Value.First());
            }

            return nvc;
        }

        public NameValueCollection Convert(IEnumerable<KeyValuePair<string, StringValues>> collection)
        {
            if (collection == null) return null;

            var nvc = new NameValueCollection();
            foreach (var item in collection)
            {
                // Unlike the dictionary, this sequence can repeat a key; Add then keeps each first
                // value under that key.
                nvc.Add(item.Key, item.Value.First());
            }

            return nvc;
        }
    }
}
