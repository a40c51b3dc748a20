/*
 * Maps a Duende IdentityServer event to an audit-argument adapter chosen by the event's runtime
 * type, so the sink can pass any supported event to the audit recorder through one interface. Each
 * adapter wraps the event it is given and reads its fields only when a property is asked for.
 * Events of any type not listed produce null, which callers treat as nothing to record.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using Cydetra.DuendeIdentityServer.AuditEventSink.Adapters;

namespace Cydetra.DuendeIdentityServer.AuditEventSink
{
    public class AdapterFactory : IAdapterFactory
    {
        public IAuditEventArguments? Create(Event evt)
        {

                        // The arms are tested top to bottom and the first matching type pattern
                        // wins, so an event type that derives from another listed type must sit
                        // above its base or it will never be reached. A null evt matches no type
                        // pattern, falls to the discard and returns null.
                        return evt switch
            {
                TokenIssuedSuccessEvent e => new TokenIssuedSuccessEventAdapter(e),
                UserLoginSuccessEvent e => new UserLoginSuccessEventAdapter(e),
                UserLoginFailureEvent e => new UserLoginFailureEventAdapter(e),
                UserLogoutSuccessEvent e => new UserLogoutSuccessEventAdapter(e),
                ConsentGrantedEvent e => new ConsentGrantedEventAdapter(e),
                ConsentDeniedEvent e => new ConsentDeniedEventAdapter(e),
                TokenIssuedFailureEvent e => new TokenIssuedFailureEventAdapter(e),
                GrantsRevokedEvent e => new GrantsRevokedEventAdapter(e),
                DeviceAuthorizationFailureEvent e => new DeviceAuthorizationFailureEventAdapter(e),
                DeviceAuthorizationSuccessEvent e => new DeviceAuthorizationSuccessEventAdapter(e),
                TokenRevokedSuccessEvent e => new TokenRevokedSuccessEventAdapter(e),
                InvalidClientConfigurationEvent e => new InvalidClientConfigurationEventAdapter(e),
                TokenIntrospectionFailureEvent e => new TokenIntrospectionFailureEventAdapter(e),
                TokenIntrospectionSuccessEvent e => new TokenIntrospectionSuccessEventAdapter(e),
                ClientAuthenticationFailureEvent e => new ClientAuthenticationFailureEventAdapter(e),
                ClientAuthenticationSuccessEvent e => new ClientAuthenticationSuccessEventAdapter(e),
                ApiAuthenticationFailureEvent e => new ApiAuthenticationFailureEventAdapter(e),
                ApiAuthenticationSuccessEvent e => new ApiAuthenticationSuccessEventAdapter(e),
                UnhandledExceptionEvent e => new UnhandledExceptionEventAdapter(e),
                BackchannelAuthenticationSuccessEvent e => new BackchannelAuthenticationSuccessEventAdapter(e),
                BackchannelAuthenticationFailureEvent e => new BackchannelAuthenticationFailureEventAdapter(e),
                InvalidIdentityProviderConfiguration e => new InvalidIdentityProviderConfigurationAdapter(e),
                _ => null,
            };
        }
    }
}
