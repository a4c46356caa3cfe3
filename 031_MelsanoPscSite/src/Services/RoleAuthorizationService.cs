using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine.Services;

namespace Melsano.Psc.Site.Services;

/// <summary>
/// Works out what a member may do in a subscription. The table below is written from the callers
/// (all check on the root subscription: ManageUsers for the accounts admin, AdminRead for the PSC
/// applications admin, ApplicationReport and SubscriptionReport for the certificate reports) and from
/// the role names: a root Owner may do everything, a Contributor everything but manage users, a
/// Reader only read and report; in a subscription, Admin manages its users, Manager writes, Monitor reads.
/// </summary>
public class RoleAuthorizationService(SubscriptionMapper subMapper) : EngineRoleAuthorizationService<
	SubscriptionMapper, Entities.Subscription, Agent, Application, SubscriptionAccess, ApplicationKey,
	AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, EntityTypes, Roles, RootRoles, Permissions>(subMapper)
{
	protected override IEnumerable<Permissions> GetSubscriptionPermissionsFromRoles(IEnumerable<Roles> subRoles, IEnumerable<RootRoles> rootRoles,
		Spa.Engine.SubscriptionSpecifier sub)
	{
		var all = subRoles.SelectMany(getPermissionsForRole)
			.Concat(rootRoles.SelectMany(getPermissionsForRootRole))
			.ToList();

		// The engine's user, member, application and invite routes check its own names: granted with the reads and
		// with the management of the subscription's users. Its installation-wide names (the subscription list, create
		// and update, api/admin, events) come only with the root Owner's everything.
		if (all.Contains(Permissions.Read)) all.AddRange([Permissions.FrameworkReadUsers, Permissions.ViewMembers, Permissions.ViewApplications]);
		if (all.Contains(Permissions.ManageUsers)) all.AddRange([Permissions.ManageMembers, Permissions.Update, Permissions.ManageInvites]);

		return all.Distinct();
	}

	private static IEnumerable<Permissions> getPermissionsForRole(Roles role) => role switch
	{
		Roles.Admin => [Permissions.Read, Permissions.Write, Permissions.ManageUsers],
		Roles.Manager => [Permissions.Read, Permissions.Write],
		Roles.Monitor => [Permissions.Read],
		_ => [],
	};

	private static IEnumerable<Permissions> getPermissionsForRootRole(RootRoles role) => role switch
	{
		// Everything but the child integration: the PSC is no parent site (AccessParentIntegration: no role).
		RootRoles.Owner => Enum.GetValues<Permissions>().Where(p => p != Permissions.AccessParentIntegration),
		RootRoles.Contributor => [Permissions.Read, Permissions.Write, Permissions.AdminRead, Permissions.ApplicationReport, Permissions.SubscriptionReport],
		RootRoles.Reader => [Permissions.Read, Permissions.AdminRead, Permissions.ApplicationReport, Permissions.SubscriptionReport],
		_ => [],
	};
}
