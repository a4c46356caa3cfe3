using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine.Services;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// Works out what a member may do in a subscription. Written from its callers: the site's own table of
/// permissions per role is not known, so no role-to-permission mapping is added here and the engine's
/// rule applies (a role grants nothing until a site maps it).
/// </summary>
public class RoleAuthorizationService(SubscriptionMapper subMapper) : EngineRoleAuthorizationService<
	SubscriptionMapper, Subscription, Agent, Application, SubscriptionAccess, ApplicationKey,
	AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, EntityTypes, Roles, RootRoles, Permissions>(subMapper)
{
}
