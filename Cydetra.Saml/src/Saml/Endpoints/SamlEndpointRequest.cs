using System.Collections.Specialized;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Endpoints.Results;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// A SAML message as received by a front-channel endpoint: the query of a GET (HTTP-Redirect) or
/// the form of a POST (HTTP-POST).
/// </summary>
internal class SamlEndpointRequest
{
    public string BindingType { get; private set; }

    public NameValueCollection Parameters { get; private set; }

    public string RawUrl { get; private set; }

    /// <summary>
    /// Null for a request that carries no SAML binding.
    /// </summary>
    public static async Task<SamlEndpointRequest> Read(HttpContext context, ISamlNameValueCollectionConverter converter)
    {
        var request = context.Request;
        if (HttpMethods.IsGet(request.Method))
        {
            return new SamlEndpointRequest
            {
                BindingType = SamlConstants.BindingUris.HttpRedirect,
                Parameters = converter.Convert(request.Query),
                RawUrl = request.GetEncodedUrl()
            };
        }

        if (HttpMethods.IsPost(request.Method) && request.HasFormContentType)
        {
            return new SamlEndpointRequest
            {
                BindingType = SamlConstants.BindingUris.HttpPost,
                Parameters = converter.Convert(await request.ReadFormAsync()),
                RawUrl = request.GetEncodedUrl()
            };
        }

        return null;
    }

    /// <summary>
    /// Keeps the error for the host's error page and sends the browser there.
    /// </summary>
    public static async Task<ISamlEndpointResult> Error(ISamlErrorMessageStore errorMessageStore, SamlHostUserInteractionOptions userInteraction, string error, string errorDescription)
    {
        var errorId = await errorMessageStore.Store(new SamlErrorMessage { Error = error, ErrorDescription = errorDescription });
        if (string.IsNullOrWhiteSpace(userInteraction.ErrorUrl))
        {
            return new SamlContentResult(StatusCodes.Status400BadRequest);
        }

        return new SamlRedirectResult(QueryHelpers.AddQueryString(userInteraction.ErrorUrl, userInteraction.ErrorIdParameter, errorId));
    }
}
