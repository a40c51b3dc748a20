using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Represents a result of a <see cref="ISamlMessageValidationContext"/> .
/// </summary>
public class SamlMessageValidationResult
{
    /// <summary>
    /// The error list is copied at construction. Errors added to the context afterwards are not
    /// seen. Subject is set only when the message is a SamlResponse, otherwise it is null.
    /// </summary>
    public SamlMessageValidationResult(ISamlMessageValidationContext validationContext)
    {
        if (validationContext is null)
            throw new ArgumentNullException(nameof(validationContext));

        Errors = validationContext.Errors.ToList();

        ValidatedMessage = new ValidatedSamlMessage
        {
            EntityId = validationContext.EntityId,
            RawUrl = validationContext.RawUrl,
            RawSamlMessage = validationContext.RawSamlMessage,
            DecodedRawSamlMessage = validationContext.DecodedRawSamlMessage,
            Signature = validationContext.Signature,
            SignatureAlgorithm = validationContext.SignatureAlgorithm,
            BindingType = validationContext.BindingType,
            RelayState = validationContext.RelayState,
            IdentityProvider = validationContext.IdentityProvider,
            Message = validationContext.SamlMessage,
            RootUrl = validationContext.RootUrl,
            Raw = validationContext.RawParameters,
            Subject = validationContext.SamlMessage is SamlResponse ssoResponse ? new ClaimsPrincipal(ssoResponse.Identity) : null
        };
    }
    
    /// <summary>
    /// Indicates if final validation result is an error or not.
    /// Error with <see cref="SamlMessageValidationError.Ignore"/> property set to <see langword="true"/> will be ignored.
    /// </summary>
    public bool IsError => Errors.Any(x => !x.Ignore);

    /// <summary>
    /// May contain ignored errors. Use IsError to decide the outcome, not whether this list is
    /// empty.
    /// </summary>
    public List<SamlMessageValidationError> Errors { get; init; }
    /// <summary>
    /// Gets or sets the validated Saml Message.
    /// </summary>
    public ValidatedSamlMessage ValidatedMessage { get; set; }

    /// <summary>
    /// Gets the error message from <see cref="Errors"/> collection.
    /// </summary>
    /// <returns>String accumulation of <see cref="SamlMessageValidationError.Error"/> and <see cref="SamlMessageValidationError.ErrorDescription"/>.</returns>
    public string GetErrorMessage()
        => string.Join("\n", Errors.Select(x => x.Error + ": " + x.ErrorDescription));
}
