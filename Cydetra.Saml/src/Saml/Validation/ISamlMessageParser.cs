namespace Cydetra.Saml.Validation;

/// <summary>
/// Parses a decoded SAML message.
/// </summary>
public interface ISamlMessageParser<T>
{
    Task<T> Parse(string xmlString);
}
