namespace Cydetra.Saml.Validation;

/// <summary>
/// A validation step that records its errors in the validation context.
/// </summary>
public interface ISamlMessageValidator
{
    Task Validate(ISamlMessageValidationContext validationContext);
}
