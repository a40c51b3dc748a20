using System.Collections.Specialized;
using Microsoft.Extensions.Primitives;

namespace Cydetra.Saml.Services;

/// <summary>
/// Converts query or form values into a NameValueCollection.
/// </summary>
public interface ISamlNameValueCollectionConverter
{
    NameValueCollection Convert(Dictionary<string, StringValues> collection);
    NameValueCollection Convert(IEnumerable<KeyValuePair<string, StringValues>> collection);
}
