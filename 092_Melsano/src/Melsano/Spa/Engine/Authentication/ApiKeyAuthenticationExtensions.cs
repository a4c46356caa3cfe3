/*
 * Registers the API-key authentication handler with ASP.NET Core under the scheme name "ApiKey".
 * All six type parameters are passed on to ApiKeyAuthenticationHandler, so one call fixes the
 * subscription, access, event, entity and role types.
 */
using System;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Authentication;

namespace Melsano.Spa.Engine.Authentication;

public static class ApiKeyAuthenticationExtensions {

    public static AuthenticationBuilder AddApiKey<TSubscription, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>(
        this AuthenticationBuilder authBuilder,
        Action<AuthenticationSchemeOptions> configureOptions = null
    ) 
        where TSubscription : EngineSubscription, ISubscription
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    {
        // This no-op default means AddScheme always receives a delegate, even when the caller
        // passes none.
        configureOptions ??= options => { };
        authBuilder.AddScheme<AuthenticationSchemeOptions, ApiKeyAuthenticationHandler<TSubscription, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>("ApiKey", configureOptions);
        return authBuilder;
    }
}
