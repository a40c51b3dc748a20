/*
 * Builds a message destination validator for the supplied options and returns a new one on each
 * Create call. Each validator receives the HTTP context accessor, which exposes the context of the
 * request being handled.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Validation;
using System;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    /// <summary>
    /// Factory is required to aid testing. 
    /// See https://github.com/dotnet/runtime/issues/36093 for context
    /// </summary>
    public class SamlMessageDestinationValidatorFactory : ISamlFactory<ISamlMessageDestinationValidator>

    {
        private readonly IHttpContextAccessor httpContextAccessor;

        /// <summary>
        /// A null accessor is rejected at construction with ArgumentNullException.
        /// </summary>
        public SamlMessageDestinationValidatorFactory(IHttpContextAccessor httpContextAccessor)
        {
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }

        public ISamlMessageDestinationValidator Create(SamlSpOptions options)
        {
            return new SamlSpMessageDestinationValidator(httpContextAccessor, options);
        }
    } 
}
