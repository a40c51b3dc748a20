using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Decides whether a sign-on request can be answered now or the user must sign in first.
/// </summary>
public interface ISamlSingleSignOnInteractionGenerator
{
    Task<SamlInteractionResponse> ProcessInteraction(ValidatedSamlMessage request);
}

/// <summary>
/// What a sign-on request needs before it can be answered.
/// </summary>
public class SamlInteractionResponse
{
    /// <summary>
    /// The user must sign in (again).
    /// </summary>
    public bool IsLogin { get; set; }
}
