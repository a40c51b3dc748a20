/*
 * Lets Newtonsoft.Json carry X509Certificate2 values as a Base64 string. Writing exports PFX when
 * the certificate has a private key and the certificate alone otherwise. Reading decodes the
 * string and loads it with an empty password.
 */
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.DynamicAuthenticationProviders.Serializers;

public class X509Certificate2Converter : JsonConverter
{
    public override bool CanConvert(Type objectType) => typeof(X509Certificate2) == objectType;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value is X509Certificate2 certificate)
        {
            // Exporting PFX keeps the private key in the JSON.
            serializer.Serialize(writer, Convert.ToBase64String(certificate.Export(certificate.HasPrivateKey ? X509ContentType.Pfx : X509ContentType.Cert)));
        }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var encodedCertificate = serializer.Deserialize<string>(reader);
        // EphemeralKeySet keeps keys in memory only, and it is not supported on macOS, so that
        // platform falls back to the default key set.
        var keyStorageFlags = RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? X509KeyStorageFlags.DefaultKeySet : X509KeyStorageFlags.EphemeralKeySet;
        // The Exportable flag lets a certificate read here be exported again by WriteJson.
        return new X509Certificate2(Convert.FromBase64String(encodedCertificate), new System.Security.SecureString(), keyStorageFlags | X509KeyStorageFlags.Exportable);
    }
}
