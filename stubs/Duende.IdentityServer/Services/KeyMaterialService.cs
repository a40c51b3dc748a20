// Stand-in for IdentityServer's key material service: one RSA key (RS256) with a self-signed certificate, made when
// the host starts and kept in memory.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Duende.IdentityServer.Models;
using Microsoft.IdentityModel.Tokens;

namespace Duende.IdentityServer.Services;

/// <summary>
/// Gives the host's signing credentials and the keys its signatures are checked with.
/// </summary>
public interface IKeyMaterialService
{
    Task<SigningCredentials> GetSigningCredentialsAsync(IEnumerable<string> allowedAlgorithms = null);

    Task<IEnumerable<SecurityKeyInfo>> GetValidationKeysAsync();
}

/// <summary>
/// Holds one RSA key, made at construction with a self-signed certificate (so it can be published in metadata);
/// it signs with RS256. A new key is made at each start.
/// </summary>
public class InMemoryKeyMaterialService : IKeyMaterialService
{
    private readonly SigningCredentials credentials;

    public InMemoryKeyMaterialService()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=IdentityServer signing", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        var key = new X509SecurityKey(certificate);
        this.credentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256);
    }

    public Task<SigningCredentials> GetSigningCredentialsAsync(IEnumerable<string> allowedAlgorithms = null)
    {
        if (allowedAlgorithms != null && allowedAlgorithms.Any() && !allowedAlgorithms.Contains(this.credentials.Algorithm))
        {
            throw new InvalidOperationException($"No signing credential for the algorithms: {string.Join(", ", allowedAlgorithms)}.");
        }

        return Task.FromResult(this.credentials);
    }

    public Task<IEnumerable<SecurityKeyInfo>> GetValidationKeysAsync()
    {
        IEnumerable<SecurityKeyInfo> keys = new[] { new SecurityKeyInfo { Key = this.credentials.Key, SigningAlgorithm = this.credentials.Algorithm } };
        return Task.FromResult(keys);
    }
}
