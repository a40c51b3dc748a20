/*
 * Stores a certificate as a single base64 string. On write it exports PFX when the certificate has
 * a private key and the bare certificate otherwise; on read it decodes the string and loads the
 * key as exportable.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers
{
    /// <summary>
    /// JSON converter enabling serialization and deserialization of X509Certificate2 objects.
    /// </summary>
    public class X509Certificate2Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
            => typeof(X509Certificate2) == objectType;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cert = value as X509Certificate2;
            if (cert != null)
            {
                // PFX keeps the private key. Without a private key, only the public certificate
                // bytes are written.
                var certAsBase64 = Convert.ToBase64String(cert.Export(cert.HasPrivateKey ? X509ContentType.Pfx : X509ContentType.Cert));
                serializer.Serialize(writer, certAsBase64);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var certAsBase64 = serializer.Deserialize<string>(reader);

            // macOS uses the default key set and other platforms use the machine key set. Both are
            // combined with Exportable so that the next WriteJson can export the private key
            // again.
            var extraKeyStorageFlags = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? X509KeyStorageFlags.DefaultKeySet
                : X509KeyStorageFlags.MachineKeySet;
            // The certificate is loaded with an empty password.
            return new X509Certificate2(Convert.FromBase64String(certAsBase64), new SecureString(), X509KeyStorageFlags.Exportable | extraKeyStorageFlags);
        }
    }
}
