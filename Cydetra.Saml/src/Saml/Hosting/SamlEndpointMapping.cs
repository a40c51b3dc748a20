namespace Cydetra.Saml.Hosting;

/// <summary>
/// Names the handler type that serves an endpoint.
/// </summary>
public class SamlEndpointMapping
{
    public SamlEndpointMapping(SamlEndpointName name, Type handlerType)
    {
        this.Name = name;
        this.HandlerType = handlerType ?? throw new ArgumentNullException(nameof(handlerType));
    }

    public SamlEndpointName Name { get; }

    public Type HandlerType { get; }
}
