/*
 * Adds parent information for a user in two steps through the integration helper: it first
 * resolves the user's model from the user's subject and an optional subscription specifier, then
 * hands both the user entity and that model to the helper's two-argument AddParentInfoAsync. The
 * long list of type parameters and constraints mirrors the helper's own generic signature, so the
 * extension can be called on any closed helper type without restating its arguments. Nothing is
 * cached between the two awaited calls.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.ParentIntegration;

public static class ParentIntegrationHelperExtensions
{
	/// <summary>
	/// Extension entry point that needs only the user entity. The model is fetched with
	/// GetUserAsync before AddParentInfoAsync is called because that overload takes the model as
	/// input. When subSpecifier is omitted it stays null and is passed through unchanged. The
	/// constraints must match those declared on EngineParentIntegrationHelper, since the helper
	/// type is named here with every one of its parameters; adding or reordering a parameter there
	/// means editing this signature too. Any exception from either call propagates to the caller.
	/// </summary>
	public static async Task AddParentInfoAsync<
		TEntitiesRepository,
		TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
		TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
		TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
		TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions
	>(
		this EngineParentIntegrationHelper<
			TEntitiesRepository,
			TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
			TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
			TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
			TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions
		> helper, TUser user, SubscriptionSpecifier? subSpecifier = default)
		where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
		where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
		where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
		where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
		where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
		where TSubscription : EngineSubscription, ISubscription
		where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
		where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
		where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
		where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
		where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
		where TSubscriptionModel : EngineSubscriptionModel, new()
		where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
		where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
		where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
		where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
		where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
	{
		var userModel = await helper.GetUserAsync(user.Subject, subSpecifier);
		await helper.AddParentInfoAsync(user, userModel);
	}
}
