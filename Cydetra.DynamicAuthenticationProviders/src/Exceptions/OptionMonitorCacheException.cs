/*
 * An exception type with the usual message and inner-exception constructors, marked Serializable.
 */
namespace Cydetra.DynamicAuthenticationProviders.Exceptions;

[Serializable]
public class OptionMonitorCacheException : Exception
{
    public OptionMonitorCacheException()
    {
    }

    public OptionMonitorCacheException(string message) : base(message)
    {
    }

    public OptionMonitorCacheException(string message, Exception inner) : base(message, inner)
    {
    }
}
