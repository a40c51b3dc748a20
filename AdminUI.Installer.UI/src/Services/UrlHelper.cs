/*
 * Converts between scheme/host/port settings and URL strings. CreateUrlString leaves out ports
 * that need not be written, and the two Deconstructor overloads split an absolute URL into its
 * parts, giving empty strings and port 0 when the value is not a well-formed absolute URI.
 */
using System;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Utility for creating url
    /// </summary>
    public class UrlHelper
    {
        public static string CreateUrlString(string scheme, string host, int port)
        {
            switch (port)
            {
                case 0:
                    break;
                case 80: //http
                    break;
                case 443:
                    {
                        if (string.Equals(scheme, "http", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return $"{scheme}://{host}:{port}";
                        }
                    }
                    break;
                default:
                    return $"{scheme}://{host}:{port}";
            }

            return $"{scheme}://{host}";
        }

        public static void Deconstructor<T>(string value, Action<T, string> schemeSetter,
            Action<T, string> hostSetter, Action<T, int> portSetter, T siteSettings)
        {
            if (Uri.IsWellFormedUriString(value, UriKind.Absolute))
            {
                Uri uri = new Uri(value);
                schemeSetter(siteSettings, uri.Scheme);
                hostSetter(siteSettings, uri.Host);
                portSetter(siteSettings, uri.Port);
            }
            else
            {
                schemeSetter(siteSettings, string.Empty);
                hostSetter(siteSettings, string.Empty);
                portSetter(siteSettings, 0);
            }
        }

        /// <summary>
        /// Same rules as the setter overload, but the parts are returned as a tuple.
        /// </summary>
        public static (string Scheme, string Host, int Port) Deconstructor(string value)
        {
            if (Uri.IsWellFormedUriString(value, UriKind.Absolute))
            {
                Uri uri = new Uri(value);
                return (uri.Scheme, uri.Host, uri.Port);
            }
            return (string.Empty, string.Empty, 0);
        }
    }
}
