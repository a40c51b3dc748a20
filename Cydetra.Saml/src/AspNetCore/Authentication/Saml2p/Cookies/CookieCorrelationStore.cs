/*
 * Keeps a SAML request correlation message alive between the outgoing request and the returning
 * response by storing it in a cookie. Add serializes the message, encrypts it with an ASP.NET Core
 * data protector under the purpose "saml2p", and Base64Url-encodes the result into the cookie
 * named by options.CorrelationCookie. Get reverses those steps on the incoming cookie, and Remove
 * deletes the cookie. Get does not delete the cookie itself, so the caller must call Remove. Add
 * and Get must create their protectors with the same purpose string for the round trip to work.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Cookies
{
    public class CookieCorrelationStore : ISamlCorrelationStore
    {
        /// <summary>
        /// Passed to CookieBuilder.Build so that the cookie options can depend on the current
        /// request.
        /// </summary>
        private readonly IHttpContextAccessor contextAccessor;
        private readonly IDataProtectionProvider dataProtectionProvider;

        public CookieCorrelationStore(
            IHttpContextAccessor contextAccessor,
            IDataProtectionProvider dataProtectionProvider)
        {
            this.contextAccessor = contextAccessor ?? throw new ArgumentNullException(nameof(contextAccessor));
            this.dataProtectionProvider = dataProtectionProvider ?? throw new ArgumentNullException(nameof(dataProtectionProvider));
        }

        public Task Add(
            HttpResponse response,
            SamlRequestCorrelationMessage requestCorrelationMessage,
            Saml2pAuthenticationOptions options)
        {
            if (response is null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // A payload protected under any other purpose string fails to unprotect in Get, which
            // creates its protector with this same string.
            var dataProtector = this.dataProtectionProvider.CreateProtector("saml2p");
            var protectedCorrelationData = dataProtector.Protect(requestCorrelationMessage.Serialize());
            // Protected bytes are binary, so they are Base64Url encoded to form a legal cookie
            // value.
            var cookieValue = Base64UrlTextEncoder.Encode(protectedCorrelationData);

            // An essential cookie is written even when a consent policy has not been accepted.
            // This sets the flag on the shared options object, so it stays set for every later
            // call.
            options.CorrelationCookie.IsEssential = true;

            var cookieOptions = options.CorrelationCookie.Build(this.contextAccessor.HttpContext);
            response.Cookies.Append(options.CorrelationCookie.Name, cookieValue, cookieOptions);

            return Task.CompletedTask;
        }

        public Task<SamlRequestCorrelationMessage> Get(HttpRequest request, Saml2pAuthenticationOptions options)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // A missing cookie leaves cookieValue null, and Get then returns a null message
            // instead of throwing.
            request.Cookies.TryGetValue(options.CorrelationCookie.Name, out var cookieValue);
            SamlRequestCorrelationMessage requestCorrelationMessage = null;
            if (cookieValue != null)
            {
                var dataProtector = this.dataProtectionProvider.CreateProtector("saml2p");
                var data = Base64UrlTextEncoder.Decode(cookieValue);
                // Unprotect throws if the bytes were altered or were protected under another
                // purpose or key. A tampered cookie therefore surfaces as an exception, not as a
                // null result.
                var correlationData = dataProtector.Unprotect(data);

                requestCorrelationMessage = new SamlRequestCorrelationMessage(correlationData);
            }

            return Task.FromResult(requestCorrelationMessage);
        }

        public Task Remove(HttpResponse response, Saml2pAuthenticationOptions options)
        {
            if (response is null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // Delete gets the same built options as Add so that the path and domain match, because
            // a browser only clears a cookie whose path and domain agree with those it was set
            // with.
            var cookieOptions = options.CorrelationCookie.Build(this.contextAccessor.HttpContext);
            response.Cookies.Delete(options.CorrelationCookie.Name, cookieOptions);

            return Task.CompletedTask;
        }
    }
}
