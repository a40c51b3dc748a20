using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Validation.Validators;

/// <summary>
/// Custom SAML validation override. For internal use only.
/// </summary>
public sealed class DefaultCustomSamlValidationOverride : BaseCustomSamlValidationOverride
{
    /// <summary>
    /// Adds nothing to the base class and keeps its default behaviour.
    /// </summary>
    public DefaultCustomSamlValidationOverride()
    {
    }
}
