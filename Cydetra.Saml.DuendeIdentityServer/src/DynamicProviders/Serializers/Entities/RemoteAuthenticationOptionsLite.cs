/*
 * Adds the remote authentication settings to the scheme options copy. Value-typed settings are
 * nullable here, so a member missing from the JSON reads as null and leaves the target's current
 * value in place when copied back.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using System;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities
{
    public class RemoteAuthenticationOptionsLite : AuthenticationSchemeOptionsLite
    {
        public RemoteAuthenticationOptionsLite() : base()
        {
        }

        /// <summary>
        /// The base constructor copies the shared string settings first, then this constructor
        /// fills every remote setting, so a serialized copy holds all of them.
        /// </summary>
        public RemoteAuthenticationOptionsLite(RemoteAuthenticationOptions options) : base(options)
        {
            this.CallbackPath = options.CallbackPath;
            this.SignInScheme = options.SignInScheme;
            this.SaveTokens = options.SaveTokens;
            this.RemoteAuthenticationTimeout = options.RemoteAuthenticationTimeout;
            this.BackchannelTimeout = options.BackchannelTimeout;
            this.AccessDeniedPath = options.AccessDeniedPath;
            this.ReturnUrlParameter = options.ReturnUrlParameter;
        }

        public PathString? CallbackPath { get; set; }

        public string SignInScheme { get; set; }

        public bool? SaveTokens { get; set; }

        public TimeSpan? RemoteAuthenticationTimeout { get; set; }

        public PathString? AccessDeniedPath { get; set; }

        public TimeSpan? BackchannelTimeout { get; set; }

        public string ReturnUrlParameter { get; set; }

        /// <summary>
        /// This is an overload of the base ToOptions with a more specific parameter type; a
        /// RemoteAuthenticationOptions argument selects it.
        /// </summary>
        public void ToOptions(RemoteAuthenticationOptions options)
        {
            if (options == null) return;

            // The base call applies the shared string settings before the remote ones.
            base.ToOptions(options);
            options.CallbackPath = this.CallbackPath ?? options.CallbackPath;
            options.SignInScheme = this.SignInScheme ?? options.SignInScheme;
            // Example: stored null leaves the target's SaveTokens as it was, and stored true sets
            // it to true.
            options.SaveTokens = this.SaveTokens ?? options.SaveTokens;
            options.RemoteAuthenticationTimeout = this.RemoteAuthenticationTimeout ?? options.RemoteAuthenticationTimeout;
            options.BackchannelTimeout = this.BackchannelTimeout ?? options.BackchannelTimeout;
            options.AccessDeniedPath = this.AccessDeniedPath ?? options.AccessDeniedPath;
            options.ReturnUrlParameter = this.ReturnUrlParameter ?? options.ReturnUrlParameter;
        }
    }
}
