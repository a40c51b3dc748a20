/*
 * Wraps a dictionary from handler types to options types and checks each pair on Add. The key must
 * be assignable to IAuthenticationHandler and the value to AuthenticationSchemeOptions. Otherwise
 * Add throws AuthenticationHandlerMapperException. All the other dictionary members forward to the
 * inner dictionary unchanged.
 */
using System.Collections;
using Microsoft.AspNetCore.Authentication;
using Cydetra.DynamicAuthenticationProviders.Exceptions;

namespace Cydetra.DynamicAuthenticationProviders.Configuration;

/// <summary>
/// Maps <see cref="IAuthenticationHandler"/>'s to their corresponding <see cref="AuthenticationSchemeOptions"/>
/// </summary>
public class AuthenticationHandlerMapper : IDictionary<Type, Type>
{
    private readonly IDictionary<Type, Type> dictionary = new Dictionary<Type, Type>();

    public void Add(KeyValuePair<Type, Type> item)
    {
        // Example: (OpenIdConnectHandler, OpenIdConnectOptions) passes, while (string,
        // OpenIdConnectOptions) fails on the key. A null key or value fails IsAssignableFrom and
        // raises the mapper exception, not ArgumentNullException. A duplicate key that passes the
        // check still throws from the inner Dictionary.
        if (typeof(IAuthenticationHandler).IsAssignableFrom(item.Key) &&
            typeof(AuthenticationSchemeOptions).IsAssignableFrom(item.Value))
        {
            dictionary.Add(item);
        }
        else
        {
            throw new AuthenticationHandlerMapperException(
                $"Key must implement {nameof(IAuthenticationHandler)} & Value must implement {nameof(AuthenticationSchemeOptions)}");
        }
    }

    public IEnumerator<KeyValuePair<Type, Type>> GetEnumerator() => dictionary.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Clear() => dictionary.Clear();
    public bool Contains(KeyValuePair<Type, Type> item) => dictionary.Contains(item);
    public void CopyTo(KeyValuePair<Type, Type>[] array, int arrayIndex) => dictionary.CopyTo(array, arrayIndex);
    public bool Remove(KeyValuePair<Type, Type> item) => dictionary.Remove(item);
    public int Count => dictionary.Count;
    public bool IsReadOnly => dictionary.IsReadOnly;
    /// <summary>
    /// This overload routes through the pair overload, so both forms of Add apply the same type
    /// check.
    /// </summary>
    public void Add(Type key, Type value) => Add(new KeyValuePair<Type, Type>(key, value));
    public bool ContainsKey(Type key) => dictionary.ContainsKey(key);
    public bool Remove(Type key) => dictionary.Remove(key);
    public bool TryGetValue(Type key, out Type value) => dictionary.TryGetValue(key, out value);

    public Type this[Type key]
    {
        get => dictionary[key];
        set => dictionary[key] = value;
    }

    public ICollection<Type> Keys => dictionary.Keys;
    public ICollection<Type> Values => dictionary.Values;
}
