namespace Cydetra.Saml.Validation;

/// <summary>
/// Checks that a message's Destination is this service provider's endpoint.
/// </summary>
public interface ISamlMessageDestinationValidator
{
    Task<SamlValidationResult> Validate(ValidatedSamlMessage message);
}
