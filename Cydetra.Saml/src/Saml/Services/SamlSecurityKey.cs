using Microsoft.IdentityModel.Tokens;

namespace Cydetra.Saml.Services;

public class SamlSecurityKey
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="key">The Key</param>
    /// <param name="signingAlgorithm">The recommended algorithm to use when signing or validating signatures with the provided Key.</param>
    public SamlSecurityKey(SecurityKey key, string signingAlgorithm)
    {
        // A blank algorithm is rejected as well as null.
        if (string.IsNullOrWhiteSpace(signingAlgorithm))
        {
            throw new ArgumentNullException(nameof(signingAlgorithm));
        }

        Key = key ?? throw new ArgumentNullException(nameof(key));
        SigningAlgorithm = signingAlgorithm;
    }

    public SecurityKey Key { get; }
    public string SigningAlgorithm { get; }
}
