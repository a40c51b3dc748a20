namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Dynamic Auth specific <see cref="AuthenticationBuilder"/>. 
/// </summary>
public interface IDynamicAuthenticationBuilder
{
    /// <summary>
    /// Service collection that dynamic-provider registrations are added to.
    /// </summary>
    public IServiceCollection Services { get; }
}
