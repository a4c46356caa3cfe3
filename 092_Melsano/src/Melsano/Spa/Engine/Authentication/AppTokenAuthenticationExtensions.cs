/*
 * Registers the app-token authentication handler under the scheme name "AppToken", closing its
 * generic parameters over the caller's subscription, event, entity and role types. Options default
 * to a callback that changes nothing, and the same builder is returned so registrations can be
 * chained.
 */
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Authentication;


namespace Melsano.Spa.Engine.Authentication;

public static class AppTokenAuthenticationExtensions {
    public static AuthenticationBuilder AddAppToken<TSubscription, TEventTypes, TEntityTypes, TRoles>(
        this AuthenticationBuilder authBuilder,
        Action<AuthenticationSchemeOptions>? configureOptions = null)
            where TSubscription : EngineSubscription, ISubscription {

        configureOptions ??= options => {
            // pass...
        };

        authBuilder.AddScheme<
            AuthenticationSchemeOptions,
            AppTokenAuthenticationHandler<TSubscription, TEventTypes, TEntityTypes, TRoles>>(
                "AppToken", configureOptions);

        return authBuilder;
    }
}
