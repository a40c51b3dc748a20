using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Validation.Validators;

/// <summary>
/// Custom validator for consumers to override any of the logic in the SAML validators
/// </summary>
public interface ICustomSamlValidationOverride
{
    /// <summary>
    /// Called before a requirement is checked. The result decides how the caller goes on.
    /// </summary>
    Task<bool> PreValidateRequirementAsync(HttpContext context, SamlRequirement samlValidatorType);

    /// <summary>
    /// Called after a requirement, with the validated message.
    /// </summary>
    Task<bool> PostValidateRequirementAsync(HttpContext context, ValidatedSamlMessage validatedSamlMessage, SamlRequirement samlValidatorType);
}
