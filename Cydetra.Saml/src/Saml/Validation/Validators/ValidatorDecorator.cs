/*
 * Base class for validators that wrap another validator. Validate forwards to the wrapped
 * validator unless a subclass overrides it, and Invalid builds a failed result.
 */
using System.Threading.Tasks;

namespace Cydetra.Saml.Validation.Validators;

internal abstract class ValidatorDecorator : IValidator
{
    private readonly IValidator validator;

    public ValidatorDecorator(IValidator validator)
    {
        this.validator = validator;
    }

    public virtual Task<SamlValidationResult> Validate()
    {
        return this.validator.Validate();
    }

    internal static SamlValidationResult Invalid(ValidatedSamlMessage request, string error, string? errorDescription = null, string? debugDetails = null)
        => new SamlValidationResult(request, error, errorDescription, debugDetails);
}
