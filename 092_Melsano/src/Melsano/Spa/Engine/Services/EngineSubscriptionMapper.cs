using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Maps a resource to the subscription that owns it, for access checks. Sites override
/// <see cref="GetSpecifier"/> for their own entity types and fall back to this one.
/// </summary>
public class EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
    TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
{
    /// <summary>
    /// The subscription owning the resource, or null when the resource has none (then no subscription permission applies).
    /// </summary>
    public virtual SubscriptionSpecifier? GetSpecifier(object? resource)
    {
        switch (resource)
        {
            case null:
                return null;
            case SubscriptionSpecifier specifier:
                return specifier;
            case Guid subscriptionId:
                return new SubscriptionSpecifier(subscriptionId);
            case TSubscription subscription:
                return new SubscriptionSpecifier(subscription.Id);
            case TApplicationKey appKey:
                return appKey.Application?.SubscriptionSpecifier;
            case TApplication app:
                return app.SubscriptionSpecifier;
            case TSubscriptionAccess access:
                return access.SubscriptionSpecifier;
            case Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite:
                return invite.SubscriptionSpecifier;
            default:
                return null;
        }
    }
}
