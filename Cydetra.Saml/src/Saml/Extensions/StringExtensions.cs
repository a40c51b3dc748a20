using System.Security.Cryptography;
using System.Text;

namespace Cydetra.Saml.Extensions;

/// <summary>
/// URL and path helpers for building endpoint addresses and redirects, and the hash used to key
/// stored artifacts.
/// </summary>
public static class StringExtensions
{
    public static string EnsureTrailingSlash(this string value)
    {
        if (value != null && !value.EndsWith('/'))
        {
            return value + "/";
        }

        return value;
    }

    public static string RemoveTrailingSlash(this string value)
    {
        if (value != null && value.EndsWith('/'))
        {
            return value[..^1];
        }

        return value;
    }

    public static string RemoveLeadingSlash(this string value)
    {
        if (value != null && value.StartsWith('/'))
        {
            return value[1..];
        }

        return value;
    }

    /// <summary>
    /// True for a path on this host: "/x" or "~/x", but not "//host" or "/\host", which browsers
    /// follow to another host.
    /// </summary>
    public static bool IsLocalUrl(this string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }

        if (url[0] == '/')
        {
            return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
        }

        if (url.Length > 1 && url[0] == '~' && url[1] == '/')
        {
            return url.Length == 2 || (url[2] != '/' && url[2] != '\\');
        }

        return false;
    }

    /// <summary>
    /// Scheme, host and port of an absolute URL, for example "https://idp.example:8443"; null
    /// when the value is not an absolute URL.
    /// </summary>
    public static string GetOrigin(this string url)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return uri.GetLeftPart(UriPartial.Authority);
        }

        return null;
    }

    /// <summary>
    /// Base64 SHA-256 of the UTF-8 text.
    /// </summary>
    public static string CreateSha256Hash(this string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
    }
}
