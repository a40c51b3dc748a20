// Stand-in for IdentityServer's pipeline entry: UseIdentityServer().
namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// The host's pipeline entry.
/// </summary>
public static class IdentityServerApplicationBuilderExtensions
{
    /// <summary>
    /// Adds the host's part of the pipeline: authentication of the request by the default scheme.
    /// </summary>
    public static IApplicationBuilder UseIdentityServer(this IApplicationBuilder app)
    {
        ArgumentNullException.ThrowIfNull(app);
        app.UseAuthentication();
        return app;
    }
}
