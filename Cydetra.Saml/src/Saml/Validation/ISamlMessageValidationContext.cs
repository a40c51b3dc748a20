using System.Collections.Specialized;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation;

/// <summary>
/// A received message and its request data, with the errors the validators found.
/// </summary>
public interface ISamlMessageValidationContext
{
    /// <summary>
    /// The errors recorded so far, including those marked as ignored.
    /// </summary>
    IEnumerable<SamlMessageValidationError> Errors { get; }
    /// <summary>
    /// The parsed message.
    /// </summary>
    SamlMessage SamlMessage { get; }
    string RelayState { get; }
    string RawUrl { get; }
    string BindingType { get; }
    string EntityId { get; }
    string RootUrl { get; }
    string RawSamlMessage { get; }
    string SignatureAlgorithm { get; }
    string Signature { get; }
    string DecodedRawSamlMessage { get; }
    SamlOptions SamlOptions { get; }
    HttpContext HttpContext { get; }
    IdentityProvider IdentityProvider { get; }
    NameValueCollection RawParameters { get; }

    /// <summary>
    /// Records an error.
    /// </summary>
    void AddError(SamlMessageValidationError error);

    /// <summary>
    /// Marks the recorded errors of type T that match the predicate as ignored.
    /// </summary>
    void IgnoreAll<T>(Func<SamlMessageValidationError, bool> predicate) where T : SamlMessageValidationError;

    /// <summary>
    /// Marks all recorded errors of type T as ignored.
    /// </summary>
    void IgnoreAll<T>() where T : SamlMessageValidationError;
}
