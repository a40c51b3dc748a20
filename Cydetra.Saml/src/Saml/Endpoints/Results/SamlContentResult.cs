using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Endpoints.Results;

/// <summary>
/// Writes a text body with a status code, such as metadata, or an error status without a body.
/// </summary>
public class SamlContentResult : ISamlEndpointResult
{
    public SamlContentResult(int statusCode, string contentType = null, string content = null)
    {
        this.StatusCode = statusCode;
        this.ContentType = contentType;
        this.Content = content;
    }

    public int StatusCode { get; }
    public string ContentType { get; }
    public string Content { get; }

    public async Task Execute(HttpContext context)
    {
        context.Response.StatusCode = this.StatusCode;
        if (this.Content != null)
        {
            context.Response.ContentType = this.ContentType;
            await context.Response.WriteAsync(this.Content);
        }
    }
}
