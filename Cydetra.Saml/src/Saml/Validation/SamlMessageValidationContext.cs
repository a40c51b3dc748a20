/*
 * Holds one incoming SAML message, its raw parts and the errors found during validation.
 * Validators add errors to it, and IgnoreAll lets override code mark errors of an exact type as
 * ignored instead of removing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation;

// ReSharper disable once InheritdocConsiderUsage
/// <inheritdoc />
public class SamlMessageValidationContext : ISamlMessageValidationContext
{
    /// <summary>
    /// The list is private and exposed only as an enumerable, so errors can be added or flagged but
    /// not removed from outside.
    /// </summary>
    private readonly List<SamlMessageValidationError> errors = new();

    /// <inheritdoc />
    public IEnumerable<SamlMessageValidationError> Errors => errors;
    /// <inheritdoc />
    public SamlMessage SamlMessage { get; init; }
    /// <inheritdoc />
    public string RelayState { get; init; }
    /// <inheritdoc />
    public string RawUrl { get; init; }
    /// <inheritdoc />
    public string BindingType { get; init; }
    /// <inheritdoc />
    public string EntityId { get; init; }
    /// <inheritdoc />
    public string RootUrl { get; init; }
    /// <inheritdoc />
    public string RawSamlMessage { get; init; }
    /// <inheritdoc />
    public string SignatureAlgorithm { get; init; }
    /// <inheritdoc />
    public string Signature { get; init; }
    /// <inheritdoc />
    public string DecodedRawSamlMessage { get; init; }
    public SamlOptions SamlOptions { get; init; }
    public HttpContext HttpContext { get; init; }
    /// <inheritdoc />
    public IdentityProvider IdentityProvider { get; init; }
    /// <inheritdoc />
    public NameValueCollection RawParameters { get; init; }

    /// <inheritdoc />
    public void AddError(SamlMessageValidationError error)
        => errors.Add(error);
    
    /// <inheritdoc />
    public void IgnoreAll<T>(Func<SamlMessageValidationError, bool> predicate)
        where T : SamlMessageValidationError
        => IgnoreErrorByType<T>(Errors.Where(predicate).ToList());

    /// <inheritdoc />
    public void IgnoreAll<T>() where T : SamlMessageValidationError
        => IgnoreErrorByType<T>(errors);

    /// <summary>
    /// Matching uses the exact runtime type, so an error of a subclass of T is not flagged.
    /// </summary>
    private static void IgnoreErrorByType<T>(List<SamlMessageValidationError> errors) where T : SamlMessageValidationError
    {
        if (errors is null)
            throw new ArgumentNullException(nameof(errors));

        // An empty list returns before searching. A null list throws.
        if(!errors.Any()) return;

        // For the predicate overload, only errors that pass the predicate and are exactly of type
        // T are flagged. Other errors that pass the predicate are left as they are.
        foreach(var error in errors.FindAll(x => x.GetType() == typeof(T)))
            error.Ignore = true;
    }
}
