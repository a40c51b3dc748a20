using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Events;

namespace Cydetra.Saml.Hosting;

/// <summary>
/// Serves the SAML endpoints: a request for one of them is handed to its handler and the handler's
/// result is written; any other request goes on down the pipeline.
/// </summary>
public class IdentityServerSamlMiddleware
{
    private readonly RequestDelegate next;
    private readonly ILogger<IdentityServerSamlMiddleware> logger;

    public IdentityServerSamlMiddleware(RequestDelegate next, ILogger<IdentityServerSamlMiddleware> logger)
    {
        this.next = next ?? throw new ArgumentNullException(nameof(next));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task Invoke(HttpContext context, ISamlEndpointRouter router, ISamlEventService eventService)
    {
        var endpoint = router.Find(context);
        if (endpoint == null)
        {
            await this.next(context);
            return;
        }

        try
        {
            var result = await endpoint.Process(context);
            if (result != null)
            {
                await result.Execute(context);
            }
        }
        catch (Exception ex)
        {
            this.logger.LogCritical(ex, "Unhandled exception in the SAML endpoint {Path}", context.Request.Path);
            await eventService.RaiseAsync(new SamlUnhandledExceptionEvent(ex));
            throw;
        }
    }
}
