namespace Cydetra.Saml.Validation;

/// <summary>
/// A validation step; decorators wrap one another and each adds its own check.
/// </summary>
public interface IValidator
{
    Task<SamlValidationResult> Validate();
}
