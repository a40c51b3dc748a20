namespace Cydetra.Saml.Validation;

/// <summary>
/// Custom validator for consumers to override any of the logic in the SAML validators.
/// </summary>
public interface ICustomSamlValidationOverride
{
    /// <summary>
    /// Called after the built-in validators of an SSO response; it can mark recorded errors as ignored.
    /// </summary>
    Task ValidateSamlSSOResponse(ISamlMessageValidationContext samlMessageValidationContext);
}
