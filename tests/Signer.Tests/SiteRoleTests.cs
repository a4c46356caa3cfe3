/*
 * Checks the site's role-to-permission rules through the engine's authorization services. Each
 * test builds a fresh service provider whose subscription cache holds two shared subscriptions: an
 * organization and a personal one with a known owner. Principals carry an agent id, organization
 * roles bound to the organization, and root roles. The tests then ask, through
 * IAuthorizationService, whether a permission holds on a subscription, a document or the root
 * specifier. Refusal is expected to surface as ForbiddenException.
 */
using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The site's role -> permission map, checked through the engine's authorization path (policy handler, subscription mapper).
/// </summary>
public class SiteRoleTests
{
	/// <summary>
	/// The organization has no owner. The personal subscription's OwnerId is the id that the owner
	/// test gives its principal.
	/// </summary>
	private static readonly Subscription org = new() { Id = Guid.NewGuid(), Name = "Org" };
	private static readonly Guid ownerId = Guid.NewGuid();
	private static readonly Subscription personal = new() { Id = Guid.NewGuid(), OwnerId = ownerId };

	private static (IAuthorizationService, RoleAuthorizationService) services()
	{
		// The cache is a singleton, so the instance filled below is the one every later resolution
		// from this provider returns.
		var services = new ServiceCollection().AddLogging().AddSingleton<SubscriptionCache>().AddSingleton<IAccessTicketProvider, AccessTicketProvider>();
		services.AddDataProtection();
		services.AddAuthorization();
		services.AddEngineAuthorization<RoleAuthorizationService, SubscriptionMapper, Subscription, Agent, Melsano.Signer.Site.Entities.Application, SubscriptionAccess,
			ApplicationKey, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, EventTypes, EntityTypes, Roles, RootRoles, Permissions>();
		var provider = services.BuildServiceProvider();
		var cache = provider.GetRequiredService<SubscriptionCache>();
		// Both subscriptions go into the cache before any check, since the documents in the tests
		// carry only a SubscriptionId.
		cache.Update(org.Id, org);
		cache.Update(personal.Id, personal);
		return (provider.GetRequiredService<IAuthorizationService>(), provider.GetRequiredService<RoleAuthorizationService>());
	}

	/// <summary>
	/// Organization roles are always set on the organization's id, never on the personal
	/// subscription's. Root roles are set without a subscription.
	/// </summary>
	private static ClaimsPrincipal user(Guid id, Roles[] roles, params RootRoles[] rootRoles)
	{
		var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(Claims.AgentId, id.ToString())], "test"));
		foreach (var role in roles) user.SetRole(org.Id, role);
		foreach (var role in rootRoles) user.SetRootRole(role);
		return user;
	}

	/// <summary>
	/// Only ForbiddenException becomes false; any other exception propagates and fails the test.
	/// </summary>
	private static async Task<bool> may(IAuthorizationService auth, ClaimsPrincipal user, object resource, Permissions permission)
	{
		try
		{
			await auth.RequirePermissionAsync(user, resource, permission);
			return true;
		}
		catch (ForbiddenException)
		{
			return false;
		}
	}

	[Fact]
	public async Task OrganizationRolesGrantTheirPermissionsAndNoSystemOnes()
	{
		var (auth, roles) = services();
		var doc = new Document { Id = Guid.NewGuid(), SubscriptionId = org.Id };
		var admin = user(Guid.NewGuid(), [Roles.Signer, Roles.Administrator]);
		var op = user(Guid.NewGuid(), [Roles.Signer, Roles.Operator]);
		var member = user(Guid.NewGuid(), [Roles.Signer]);

		// Administrator may update settings and Operator may not. Signer alone may send for
		// approval but not manage a document, which Operator may.
		Assert.True(await may(auth, admin, org, Permissions.UpdateSettings));
		Assert.False(await may(auth, op, org, Permissions.UpdateSettings));
		Assert.True(await may(auth, member, doc, Permissions.SendApproval));
		Assert.False(await may(auth, member, doc, Permissions.ManageDocument));
		Assert.True(await may(auth, op, doc, Permissions.ManageDocument));
		// The system's own settings are for root roles only, even for an organization's administrator.
		Assert.False(await may(auth, admin, org, Permissions.ManageNotificationProviders));
		// The access handlers' path (roles of an access row).
		Assert.Contains(Permissions.CanManageSignersInFolders, roles.GetPermissionsFromRoles([Roles.Manager]));
		// GetPermissionsFromRoles maps roles straight to permissions, with no principal or
		// resource involved.
		Assert.DoesNotContain(Permissions.CanManageSignersInFolders, roles.GetPermissionsFromRoles([Roles.Operator]));
	}

	[Fact]
	public async Task PersonalSubscriptionOwnerAndRootRoles()
	{
		var (auth, _) = services();
		var doc = new Document { Id = Guid.NewGuid(), SubscriptionId = personal.Id };

		// A principal with no roles but the owner's agent id may edit the flow of a document in
		// the personal subscription.
		Assert.True(await may(auth, user(ownerId, []), doc, Permissions.EditSigningFlow));
		// An Administrator role is bound to the organization's id, so it grants nothing on the
		// personal subscription.
		Assert.False(await may(auth, user(Guid.NewGuid(), [Roles.Administrator]), doc, Permissions.EditSigningFlow));

		// Monitor may read reports on the root but may not manage system configs, which the Admin
		// root role may.
		var reader = user(Guid.NewGuid(), [], RootRoles.Monitor);
		Assert.True(await may(auth, reader, SubscriptionSpecifier.Root, Permissions.ReadReports));
		Assert.False(await may(auth, reader, SubscriptionSpecifier.Root, Permissions.ManageSystemConfigs));
		Assert.True(await may(auth, user(Guid.NewGuid(), [], RootRoles.Admin), SubscriptionSpecifier.Root, Permissions.ManageSystemConfigs));
		// A user creates documents with a root role that grants it (DocumentService checks it on the root).
		Assert.True(await may(auth, user(Guid.NewGuid(), [], RootRoles.DocumentCreator), SubscriptionSpecifier.Root, Permissions.CreateDocument));
	}
}
