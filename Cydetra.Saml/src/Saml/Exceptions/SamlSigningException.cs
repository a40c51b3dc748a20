namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A message could not be signed.
/// </summary>
public class SamlSigningException : Exception
{
    public SamlSigningException(string message) : base(message)
    {
    }
}
