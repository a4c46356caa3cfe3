using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Services;

/// <summary>
/// Works out what a member may do in a subscription. Written from its callers: the site's own table of
/// permissions per role is not in the tree, so no role-to-permission mapping is added here and the
/// engine's rule applies (a role grants nothing until the site maps it).
/// </summary>
public class RoleAuthorizationService(SubscriptionMapper subMapper) : EngineRoleAuthorizationService<
	SubscriptionMapper, Subscription, Agent, Entities.Application, SubscriptionAccess, ApplicationKey,
	AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, EntityTypes, Roles, RootRoles, Permissions>(subMapper)
{
	/// <summary>
	/// Permissions the given subscription roles grant (no root roles).
	/// </summary>
	public IEnumerable<Permissions> GetPermissionsFromRoles(IEnumerable<Roles> roles)
		=> GetSubscriptionPermissionsFromRoles(roles ?? [], [], default);

	/// <summary>
	/// All subscriptions when a root role of the user grants the permission, else the subscriptions
	/// whose roles grant it.
	/// </summary>
	public SubscriptionScope GetSubscriptionScope(ClaimsPrincipal user, Permissions permission)
	{
		if (GetSubscriptionPermissionsFromRoles([], user.GetRootRoles<RootRoles>(), SubscriptionSpecifier.Root).Contains(permission))
			return SubscriptionScope.AllSubscriptions;
		return GetOrganizationRolesScope(user, permission);
	}

	/// <summary>
	/// The subscriptions whose roles (the user's claims on each) grant the permission; root roles
	/// do not count.
	/// </summary>
	public SubscriptionScope GetOrganizationRolesScope(ClaimsPrincipal user, Permissions permission)
	{
		var prefix = Claims.SubscriptionAccessPrefix + ":";
		var ids = user.Claims
			.Where(c => c.Type.StartsWith(prefix))
			.Select(c => Guid.TryParse(c.Type.Substring(prefix.Length), out var id) ? id : Guid.Empty)
			.Where(id => id != Guid.Empty && id != SubscriptionSpecifier.Root.Specifier)
			.Distinct()
			.Where(id => GetSubscriptionPermissionsFromRoles(user.GetRoles<Roles>(id), [], new SubscriptionSpecifier(id)).Contains(permission));
		return SubscriptionScope.Of(ids);
	}
}
