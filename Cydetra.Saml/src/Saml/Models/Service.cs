/*
 * Describes one endpoint by binding, location, index and default flag. The full constructor
 * defaults the index to 0 and the flag to false.
 */
using System;

namespace Cydetra.Saml.Models;

public class Service
{

    public Service()
    {}

    public Service(string binding, string location, int index = 0, bool isDefault = false)
    {
        Binding = binding;
        Location = location;
        Index = index;
        IsDefault = isDefault;
    }

    public string Binding { get; set; }

    public string Location { get; set; }

    public int Index { get; set; }

    public bool IsDefault { get; set; }
}
