/*
 * An exception type with the usual message and inner-exception constructors, marked Serializable.
 */
namespace Cydetra.DynamicAuthenticationProviders.Exceptions;

[Serializable]
public class JsonAuthenticationSchemeException : Exception
{
    public JsonAuthenticationSchemeException()
    {
    }

    public JsonAuthenticationSchemeException(string message) : base(message)
    {
    }

    public JsonAuthenticationSchemeException(string message, Exception inner) : base(message, inner)
    {
    }
}
