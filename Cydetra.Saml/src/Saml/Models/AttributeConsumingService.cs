using Cydetra.IdentityModel.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydetra.Saml.Models;

/// <summary>
/// Identifies a set of attributes that a service provider requires or would like.
/// </summary>
public class AttributeConsumingService
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AttributeConsumingService"/> class.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="name">The name.</param>
    /// <param name="requestedAttributes">The requested attributes.</param>
    /// <exception cref="ArgumentNullException">name or requestedAttributes</exception>
    public AttributeConsumingService(int index, LocalizedName name, IList<RequestedSamlAttribute> requestedAttributes)
    {
        // name seeds ServiceNames, so every instance starts with at least one name; more names and
        // any descriptions are added to the lists afterwards.
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        // An empty list is rejected with the same ArgumentNullException as null, so every instance
        // requests at least one attribute.
        if (requestedAttributes == null || !requestedAttributes.Any())
        {
            throw new ArgumentNullException(nameof(requestedAttributes));
        }

        Index = index;
        ServiceNames = new List<LocalizedName>() { name };
        ServiceDescriptions = new List<LocalizedName>();
        // The caller's list is stored as is, not copied, so later changes to it show through
        // RequestedAttributes.
        RequestedAttributes = requestedAttributes;
    }

    /// <summary>
    /// Gets the index.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is default.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is default; otherwise, <c>false</c>.
    /// </value>
    public bool? IsDefault { get; set; }

    /// <summary>
    /// Gets the service names.
    /// </summary>
    public IList<LocalizedName> ServiceNames { get; }

    /// <summary>
    /// Gets the service descriptions.
    /// </summary>
    public IList<LocalizedName> ServiceDescriptions { get; }

    /// <summary>
    /// Gets the requested attributes.
    /// </summary>
    public IList<RequestedSamlAttribute> RequestedAttributes { get; }
}
