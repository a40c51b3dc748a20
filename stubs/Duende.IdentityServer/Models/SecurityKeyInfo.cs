// Stand-in for IdentityServer's validation key description: a public key and the algorithm it signs with.
using Microsoft.IdentityModel.Tokens;

namespace Duende.IdentityServer.Models;

/// <summary>
/// A key that signatures can be checked with, and its signing algorithm.
/// </summary>
public class SecurityKeyInfo
{
    public SecurityKey Key { get; set; }

    public string SigningAlgorithm { get; set; }
}
