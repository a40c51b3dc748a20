using System.Threading.Tasks;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Provides the foundation for implementing a custom Saml Validation override, or allows derivation of a
/// partial implementation that can then be extended by higher-level classes.
/// </summary>
public abstract class BaseCustomSamlValidationOverride: ICustomSamlValidationOverride
{
    /// <summary>
    /// Validates Saml SSO Response for marking certain errors ignored.
    /// </summary>
    /// <param name="samlMessageValidationContext"></param>
    /// <returns></returns>
    public virtual Task ValidateSamlSSOResponse(ISamlMessageValidationContext samlMessageValidationContext)
        => Task.CompletedTask;
}
