using System.Xml;
using System.Security.Cryptography.X509Certificates;

using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.Services;

public abstract class BindingRequest
{
    public XmlElement Message { get; set; }
    public string? MessageParameter { get; set; }
    public string? RelayState { get; set; }

    /// <summary>
    /// Signing happens only when both an algorithm and a certificate are set. If either is missing,
    /// the message goes out unsigned.
    /// </summary>
    public bool RequiresSigning => !string.IsNullOrWhiteSpace(SignatureAlgorithm) && SigningCertificate != null;

    public string? SignatureAlgorithm { get; set; }

    /// <summary>
    /// Specify the certificate to use. If not specified, the newest certificate will be used.
    /// </summary>
    public X509Certificate2? SigningCertificate { get; set; }

    /// <summary>
    /// Specify a partial set of options to override the default.
    /// </summary>
    public SigningOptions? SigningOptions { get; set; }
}
