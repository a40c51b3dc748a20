namespace Cydetra.Saml.Validation;

/// <summary>
/// Checks the identity provider's configuration when the application starts.
/// </summary>
public interface ISamlStartupValidator
{
    Task Validate(IServiceProvider services);
}
