/*
 * Adapts Duende's end-session result to the SAML endpoint result interface, so SAML logout code
 * can hand control to IdentityServer's end-session handling with an error flag and messages.
 */
using Duende.IdentityServer.Endpoints.Results;
using Duende.IdentityServer.Validation;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Endpoints;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Endpoints.Results
{
  internal class IdentityServerEndSessionResult : ISamlEndpointResult
  {
    private readonly EndSessionResult result;

    public IdentityServerEndSessionResult(
      bool isError,
      string error,
      string errorDescription
    )
    {
      // The validation result carries only the error state; no validated request is set on it.
      var validationResult = new EndSessionValidationResult()
      {
        IsError = isError,
        Error = error,
        ErrorDescription = errorDescription
      };

      this.result = new EndSessionResult(validationResult);
    }

    /// <summary>
    /// Execution is delegated entirely to the wrapped EndSessionResult, which writes the response
    /// for the given context.
    /// </summary>
    public async Task Execute(HttpContext context)
    {
      await this.result.ExecuteAsync(context);
    }
  }
}
