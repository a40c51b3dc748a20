using System;

namespace Cydetra.Saml.Models;

/// <summary>
/// Represents information about a SAML attribute value.
/// </summary>
public class SamlAttributeValue
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SamlAttributeValue"/> class.
    /// </summary>
    /// <param name="value">The SAML attribute value.</param>
    /// <exception cref="ArgumentNullException">Thrown if parameter value is not provided</exception>
    public SamlAttributeValue(string value)
    {
        // Null, empty and whitespace-only values all throw ArgumentNullException, so an instance
        // never holds a blank Value.
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentNullException(nameof(value));
        }

        Value = value;
    }

    /// <summary>
    /// Gets the value of this SAML attribute.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Gets or sets the type of this SAML attribute value.
    /// </summary>
    public string Type { get; set; }
}
