/*
 * Returns one page of applications visible to the current request, plus the total number of
 * matches. Applications are taken from the entities repository and narrowed in order: deleted ones
 * are dropped, the request subscription sets the scope, and then an exact name or a free-text term
 * filters them. The query is sorted and counted before paging, so the count covers every match and
 * not just the page. Each application on the page is then turned into a model together with the
 * subscriptions it holds.
 */
using OpenTelemetry.Trace;

using Melsano.Spa.Api;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
// The search parameters under their earlier name.
using SearchParams = Melsano.Spa.Api.PaginatedSearchParams;

namespace Melsano.Spa.Engine.Business
{
    public abstract partial class EngineBusinessService<
		TEntitiesRepository,
		TAppDbContext,
		TRoleAuthorizationService,
		TSubscriptionMapper,
		TSubscriptionCache,
		TMailFormatter,
		TModelConverter,
		TParentIntegrationHelper,
		TSubscription,
		TAgent,
		TUser,
		TApplication,
		TSubscriptionAccess,
		TApplicationKey,
		TSubscriptionData,
		TSubscriptionModel,
		TUserData,
		TUserModel,
		TAuthorizationData,
		TRootAuthorizationData,
		TSubscriptionAccessModel,
		TSubscriptionAccessDetailedModel,
		TEventTypes,
		TEntityTypes,
		TErrorCodes,
		TRoles,
		TRootRoles,
		TPermissions,
		TBlobStorageFolders> : IBusinessService<
			TSubscription,
			TAgent,
			TUser,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TSubscriptionData,
			TSubscriptionModel,
			TUserData,
			TUserModel,
			TAuthorizationData,
			TRootAuthorizationData,
			TSubscriptionAccessModel,
			TSubscriptionAccessDetailedModel,
			TEventTypes,
			TEntityTypes,
			TRoles,
			TRootRoles,
			TPermissions
		>
		where TEntitiesRepository : EngineEntitiesRepository<
			TAppDbContext,
			TSubscription,
			TAgent,
			TUser,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TAuthorizationData,
			TRootAuthorizationData,
			TEventTypes,
			TEntityTypes,
			TRoles,
			TRootRoles>
		where TAppDbContext : EngineDbContext<
			TSubscription,
			TAgent,
			TUser,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TAuthorizationData,
			TRootAuthorizationData,
			TEventTypes,
			TEntityTypes,
			TRoles,
			TRootRoles>
		where TRoleAuthorizationService : EngineRoleAuthorizationService<
			TSubscriptionMapper,
			TSubscription,
			TAgent,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TAuthorizationData,
			TRootAuthorizationData,
			TSubscriptionAccessModel,
			TEntityTypes,
			TRoles,
			TRootRoles,
			TPermissions>
		where TSubscriptionMapper : EngineSubscriptionMapper<
			TSubscription,
			TAgent,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TAuthorizationData,
			TRootAuthorizationData,
			TEntityTypes,
			TRoles,
			TRootRoles>
		where TSubscriptionCache : EngineSubscriptionCache<
			TEntitiesRepository,
			TAppDbContext,
			TSubscription,
			TAgent,
			TUser,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TAuthorizationData,
			TRootAuthorizationData,
			TEventTypes,
			TEntityTypes,
			TRoles,
			TRootRoles>
		where TMailFormatter : EngineMailFormatter<
			TSubscription,
			TAgent,
			TSubscriptionAccess,
			TAuthorizationData,
			TRootAuthorizationData,
			TEventTypes,
			TEntityTypes,
			TRoles,
			TRootRoles>
		where TModelConverter : EngineModelConverter<
			TSubscription,
			TAgent,
			TUser,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TSubscriptionModel,
			TUserModel,
			TAuthorizationData,
			TRootAuthorizationData,
			TSubscriptionAccessModel,
			TSubscriptionAccessDetailedModel,
			TEventTypes,
			TEntityTypes,
			TRoles,
			TRootRoles>
		where TParentIntegrationHelper : EngineParentIntegrationHelper<
			TEntitiesRepository,
			TAppDbContext,
			TRoleAuthorizationService,
			TSubscriptionMapper,
			TSubscriptionCache,
			TSubscription,
			TAgent,
			TUser,
			TApplication,
			TSubscriptionAccess,
			TApplicationKey,
			TSubscriptionModel,
			TUserModel,
			TAuthorizationData,
			TRootAuthorizationData,
			TSubscriptionAccessModel,
			TSubscriptionAccessDetailedModel,
			TEventTypes,
			TEntityTypes,
			TErrorCodes,
			TRoles,
			TRootRoles,
			TPermissions>
		where TSubscription : EngineSubscription, ISubscription
		where TAgent : class, IAgent<
			TSubscription,
			TSubscriptionAccess,
			TEntityTypes,
			TRoles,
			TRootRoles>
		where TUser : class, TAgent, IUser<
			TSubscription,
			TSubscriptionAccess,
			TEntityTypes,
			TRoles,
			TRootRoles>, new()
		where TApplication : class, TAgent, IApplication<
			TSubscription,
			TSubscriptionAccess,
			TEntityTypes,
			TRoles,
			TRootRoles>, new()
		where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
		where TApplicationKey : EngineApplicationKey<
			TSubscription,
			TAgent,
			TApplication,
			TSubscriptionAccess,
			TEntityTypes,
			TRoles,
			TRootRoles>, new()
		where TSubscriptionData : class
		where TSubscriptionModel : EngineSubscriptionModel, new()
		where TUserData : EngineUserData<
			TAuthorizationData,
			TRootAuthorizationData,
			TRoles,
			TRootRoles>
		where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
		where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
		where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
		where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
		where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
	{

		//
		//	Applications:
		//

		public async Task<PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>> SearchAppsAsync(
			SearchParams searchParams,
			string name)
		{
			// The AppSubscriptions navigation is loaded with each application, and the soft-delete
			// flag excludes deleted applications from both the count and the page.
			IQueryable<TApplication> applications = EntitiesRepository.Applications
				.Include(u => u.AppSubscriptions)
				.Where(a => !a.IsDeleted);

			// With no request subscription, no scope filter is added, so every non-deleted
			// application stays eligible.
			if (RequestSubscription != null)
			{
				// A root subscription is filtered on root-level role flags rather than on
				// per-subscription access rows.
				if (RequestSubscription.Value.IsRoot)
				{
					// An application qualifies if it has any root role flag set. It also qualifies
					// if parent integration is enabled and its grant app id equals the parent's
					// grant app id.
					applications = applications.Where(u =>
						(u.RootRoleFlags != 0) ||
						((ParentIntegrationHelper.IsIntegrationEnabled()) && (u.GrantAppId == ParentIntegrationHelper.ParentGrantIdAppId)));
				}
				else
				{
					// A normal subscription only sees applications with an access row for that
					// subscription whose RoleFlags are non-zero. A row whose flags are all zero
					// does not count.
					applications = applications.Where(u =>
						(from s in u.AppSubscriptions
							where (s.SubscriptionId == RequestSubscription!.Value.NormalSubscriptionId) &&
								(s.RoleFlags != 0)
						select s
						).Any());
				}
			}

			// The name and search-term filters exclude each other: when a name is given,
			// searchParams.Q is ignored entirely.
			if (!string.IsNullOrEmpty(name))
			{
				// This is an exact match on the stored normalized name. The given name is
				// normalized the same way with DbNormalize, so lookups do not depend on how the
				// caller formats the name.
				applications = applications.Where(a => a.NormalizedName == name.DbNormalize());
			}
			else
			{
				// With no name, the free-text term in searchParams.Q is applied through the
				// ApplicationWithSearchTerm query extension.
				applications =
					applications.ApplicationWithSearchTerm<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>(searchParams.Q);
			}

			// Sorting by normalized name happens before Skip/Take, which keeps page boundaries
			// stable between requests.
			applications = applications.OrderBy(a => a.NormalizedName, searchParams.Order);

			// The count runs on the filtered but unpaged query, so it reports every match.
			// Example: 45 matches with Offset 40 and Limit 20 give a count of 45 but only 5 items.
			int totalCount = await applications.CountAsync();

			// The Skip/Take values come straight from the search parameters.
			List<TApplication> listApps = await applications
				.Skip(searchParams.Offset)
				.Take(searchParams.Limit)
				.ToListAsync();

			var modelApps = new List<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>();
			// The page is converted one application at a time, and each one awaits its own
			// subscription lookup before the next starts.
			foreach (TApplication app in listApps)
			{
				// Each model is built from the application, the request subscription and the
				// subscriptions that GetAgentSubscriptionsAsync loads for that application.
				modelApps.Add(ModelConverter.ToModel(app,
					RequestSubscription,
					await GetAgentSubscriptionsAsync(app)
				));
			}

			// The response pairs the page of models with the unpaged total from the earlier count.
			return new PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>(modelApps, totalCount);
		}
	}
}
