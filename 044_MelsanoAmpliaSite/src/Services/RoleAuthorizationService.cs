using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// Works out what a member may do in a subscription. The table is written from the callers (the
/// permissions the controllers and services check) and from the role names: in a subscription, Admin
/// may do everything there, Manager everything but manage the subscription's users, settings and key
/// purges, Worker read and operate (orders, issuing, key use), Monitor read only, and a registration
/// agent handle orders. On the root subscription, Owner may do everything, Contributor everything but
/// debug requests, Reader read only. The key-store administration and request debugging are root-only.
/// The engine's names: its member reads (users, application keys) go with ViewUsers to Admin and Manager, its member
/// update (users' update, members, invites) with EditUsers to Admin; its installation-wide ones (subscriptions' listing,
/// creation and edit, api/admin, events) to the root Owner; its child integration (AccessParentIntegration) to none.
/// </summary>
public class RoleAuthorizationService(SubscriptionMapper subMapper) : EngineRoleAuthorizationService<
	SubscriptionMapper, Subscription, Agent, Application, SubscriptionAccess, ApplicationKey,
	AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, EntityTypes, Roles, RootRoles, Permissions>(subMapper)
{
	private static readonly Permissions[] installation = [Permissions.ManageSubscription, Permissions.ViewAccess, Permissions.Add, Permissions.Edit,
		Permissions.Administer, Permissions.ViewWorkspaceAdministration, Permissions.ViewAgentActivity];

	private static readonly Permissions[] rootOnly = [Permissions.KeyStoreManagement, Permissions.KeyStores, Permissions.DebugHttpRequests, Permissions.HangfireAccess, Permissions.ManageSystem,
		.. installation, Permissions.AccessParentIntegration];

	private static readonly Permissions[] read = [
		Permissions.Read, Permissions.AccessCertificates, Permissions.AccessOrders, Permissions.ReadAction, Permissions.KeyReadMetadata,
		Permissions.LIST_TEMPLATES, Permissions.ListSelfOrders, Permissions.ManagedCertificateView, Permissions.OtpClientView,
		Permissions.ViewAuditLogs, Permissions.Download, Permissions.ViewKeys, Permissions.ViewCAs, Permissions.ViewCACertificates,
		Permissions.ViewOrders, Permissions.ViewCertificates, Permissions.ViewTemplates, Permissions.ViewManagedCertificates,
	];

	private static readonly Permissions[] orders = [
		Permissions.CreateOrders, Permissions.EditOrders, Permissions.UpdateOrders, Permissions.DownloadSecrets, Permissions.IssueOrderCertificate,
	];

	private static readonly Permissions[] operate = [
		.. orders, Permissions.IssueCertificates, Permissions.CAIssueCertificates, Permissions.KeyCreate, Permissions.CreateKeys,
		Permissions.KeyPerformOperations, Permissions.SigningKeyUse, Permissions.UseKey, Permissions.ManagedCertificateSign,
		Permissions.AuthenticateManagedCertificateUser,
	];

	private static readonly Permissions[] adminOnly = [
		Permissions.ListGrantUsers, Permissions.ManageSettings, Permissions.KeyApprovePurge, Permissions.PurgeKeys, Permissions.ManageAgents, Permissions.EditUsers,
		Permissions.ManageMembers, Permissions.Update, Permissions.ManageInvites, Permissions.View,
	];

	protected override IEnumerable<Permissions> GetSubscriptionPermissionsFromRoles(IEnumerable<Roles> subRoles, IEnumerable<RootRoles> rootRoles,
		SubscriptionSpecifier sub)
	{
		var fromSubRoles = subRoles.SelectMany(getPermissionsForRole);
		// Root-only permissions are never granted by a subscription role.
		if (!sub.IsRoot)
			fromSubRoles = fromSubRoles.Except(rootOnly);
		return fromSubRoles.Concat(rootRoles.SelectMany(getPermissionsForRootRole)).Distinct();
	}

	private static IEnumerable<Permissions> getPermissionsForRole(Roles role) => role switch
	{
		Roles.Admin => Enum.GetValues<Permissions>(),
		Roles.Manager => Enum.GetValues<Permissions>().Except(adminOnly),
		Roles.Worker => [.. read, .. operate],
		Roles.Monitor => read,
		Roles.RegistrationAgent => [Permissions.Read, Permissions.AccessOrders, Permissions.ViewOrders, Permissions.ListSelfOrders,
			Permissions.LIST_TEMPLATES, Permissions.ViewTemplates, Permissions.Download, .. orders],
		_ => [],
	};

	private static IEnumerable<Permissions> getPermissionsForRootRole(RootRoles role) => role switch
	{
		RootRoles.Owner => Enum.GetValues<Permissions>().Except([Permissions.AccessParentIntegration]),
		RootRoles.Contributor => Enum.GetValues<Permissions>().Except([Permissions.DebugHttpRequests, .. installation, Permissions.View, Permissions.AccessParentIntegration]),
		RootRoles.Reader => read,
		_ => [],
	};
}
