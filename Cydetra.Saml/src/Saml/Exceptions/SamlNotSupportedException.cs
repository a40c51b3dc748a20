namespace Cydetra.Saml.Exceptions;

/// <summary>
/// A message uses a version, binding or feature that is not supported.
/// </summary>
public class SamlNotSupportedException : Exception
{
    public SamlNotSupportedException()
    {
    }

    public SamlNotSupportedException(string message) : base(message)
    {
    }
}
