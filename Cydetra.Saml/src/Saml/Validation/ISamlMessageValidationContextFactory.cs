namespace Cydetra.Saml.Validation;

/// <summary>
/// Decodes and parses a received message into a validation context.
/// </summary>
public interface ISamlMessageValidationContextFactory
{
    Task<ISamlMessageValidationContext> CreateResponseValidationContext(UnvalidatedSamlMessage validationData);
}
