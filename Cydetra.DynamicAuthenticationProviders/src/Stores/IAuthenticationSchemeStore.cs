/*
 * Declares asynchronous storage operations for dynamic authentication schemes: adding one, looking
 * one up by a string key, and listing all stored schemes.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http.Features.Authentication;

namespace Cydetra.DynamicAuthenticationProviders.Stores
{
    public interface IAuthenticationSchemeStore
    {
        Task AddScheme(DynamicAuthenticationScheme scheme);
        Task<DynamicAuthenticationScheme> GetScheme(string scheme);
        Task<IEnumerable<DynamicAuthenticationScheme>> GetAllSchemes();
    }
}
