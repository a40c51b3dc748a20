/*
 * Thrown by AuthenticationHandlerMapper.Add when a pair's key or value is not of the required
 * type.
 */
namespace Cydetra.DynamicAuthenticationProviders.Exceptions;

[Serializable]
public class AuthenticationHandlerMapperException : Exception
{
    public AuthenticationHandlerMapperException()
    {
    }

    public AuthenticationHandlerMapperException(string message) : base(message)
    {
    }

    public AuthenticationHandlerMapperException(string message, Exception inner) : base(message, inner)
    {
    }
}
