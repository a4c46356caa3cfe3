using System.Security.Claims;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Works out the permissions of an agent on a resource: the resource is mapped to its subscription, and the
/// agent's roles there (and its root roles) are turned into permissions by <see cref="GetSubscriptionPermissionsFromRoles"/>.
/// </summary>
public class EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
    TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
        TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
{
    protected readonly TSubscriptionMapper SubscriptionMapper;

    public EngineRoleAuthorizationService(TSubscriptionMapper subMapper)
    {
        SubscriptionMapper = subMapper;
    }

    /// <summary>
    /// Permissions of the user on the resource; none when the resource maps to no subscription.
    /// </summary>
    public virtual IEnumerable<TPermissions> GetPermissions(ClaimsPrincipal user, object? resource)
    {
        var specifier = SubscriptionMapper.GetSpecifier(resource);
        if (specifier == null)
        {
            return Enumerable.Empty<TPermissions>();
        }
        return GetSubscriptionPermissions(user, specifier.Value);
    }

    /// <summary>
    /// Permissions from the roles the user's claims carry on the subscription, plus those of its root roles.
    /// </summary>
    public virtual IEnumerable<TPermissions> GetSubscriptionPermissions(ClaimsPrincipal user, SubscriptionSpecifier sub)
    {
        var subRoles = sub.IsRoot ? new List<TRoles>() : user.GetRoles<TRoles>(sub.NormalSubscriptionId);
        return GetSubscriptionPermissionsFromRoles(subRoles, user.GetRootRoles<TRootRoles>(), sub);
    }

    /// <summary>
    /// Permissions from an explicit list of subscription accesses and root roles.
    /// </summary>
    public virtual IEnumerable<TPermissions> GetSubscriptionPermissions(IEnumerable<TSubscriptionAccessModel> agentSubscriptions,
        IEnumerable<TRootRoles> rootRoles, SubscriptionSpecifier sub)
    {
        var subRoles = sub.IsRoot
            ? Enumerable.Empty<TRoles>()
            : agentSubscriptions.Where(s => s.SubscriptionId == sub.NormalSubscriptionId).SelectMany(s => s.Roles ?? Enumerable.Empty<TRoles>());
        return GetSubscriptionPermissionsFromRoles(subRoles, rootRoles, sub);
    }

    public virtual bool HasPermission(ClaimsPrincipal user, TPermissions permission, object? resource)
    {
        return GetPermissions(user, resource).Contains(permission);
    }

    /// <summary>
    /// Maps roles to permissions. The engine grants nothing by itself: each site says what its roles allow.
    /// </summary>
    protected virtual IEnumerable<TPermissions> GetSubscriptionPermissionsFromRoles(IEnumerable<TRoles> subRoles, IEnumerable<TRootRoles> rootRoles,
        SubscriptionSpecifier sub)
    {
        return Enumerable.Empty<TPermissions>();
    }
}
