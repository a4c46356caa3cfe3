/*
 * Implements the application side of the generic engine business service: it loads application
 * keys and runs a paged application search. Each search result becomes an API model that also
 * carries the application's subscription access info. Both key queries eager-load each key's
 * Application, so callers can read it without another round trip. The search builds one repository
 * query, then filters it by name, sorts it, counts it and pages it. For each application on the
 * page it then looks up a default origin subscription specifier and asks the
 * SubscriptionAccessManager for access info. The second partial declaration adds the
 * IBusinessService interface to the same generic class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Business
{
    partial class EngineBusinessService<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TMailFormatter, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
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
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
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
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        // Returns the key with the given id, or throws instead of returning null, so callers never
        // have to check for a missing key.
        private async Task<TApplicationKey> GetApplicationKeyOrThrowAsync(Guid id)
        {
            // Including Application loads the owning application in the same query.
            // FirstOrDefaultAsync yields null when no row has this id, which the next check turns
            // into an error.
            TApplicationKey applicationKey = await this.EntitiesRepository.ApplicationKeys.Include(k => k.Application).Where(k => k.Id == id).FirstOrDefaultAsync();
            // The common EntityNotFound code is converted into the service's own TErrorCodes enum,
            // so API callers get a code from one enum whatever the concrete error type is. The
            // message includes the requested id.
            if (applicationKey == null)
                throw new ApiException<TErrorCodes>(CommonErrorCodes.EntityNotFound.TransformEnum<CommonErrorCodes, TErrorCodes>(), $"Application key not found: {id}");

            return applicationKey;
        }
        // Despite its name, this method only reads. It returns every key whose ApplicationId
        // matches the application, or an empty list when there are none, and it never creates
        // keys.
        private async Task<List<TApplicationKey>> EnsureApplicationHasKeysAsync(TApplication application)
        {
            // Matching on ApplicationId needs only the application's Id, not a tracked entity.
            // Application is included so that each key in the list carries its owner.
            return await this.EntitiesRepository.ApplicationKeys.Include(k => k.Application).Where(k => k.ApplicationId == application.Id).ToListAsync();
        }
        // Returns one page of applications plus paging metadata. Pages are zero-based: PageNumber
        // 0 with PageSize 20 returns records 0 to 19, and PageNumber 2 skips 40 records.
        public async Task<PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>> SearchApplicationsAsync(string name, PaginatedSearchParams searchParams)
        {
            // The default order is newest first by CreatedAt. The query is only composed here;
            // nothing runs until CountAsync.
            IQueryable<TApplication> applications = this.EntitiesRepository.Applications
                .OrderByDescending(s => s.CreatedAt);

            // A null, empty or whitespace name skips the filter and matches all applications.
            // Otherwise the filter keeps names containing the given text.
            if (!String.IsNullOrWhiteSpace(name))
                applications = applications.Where(o => o.Name.Contains(name));

            // The caller's sort key and direction go to the string-based OrderBy extension, which
            // is applied to the query that already has the CreatedAt ordering. A blank OrderBy
            // keeps newest first.
            if (!String.IsNullOrWhiteSpace(searchParams.OrderBy))
                applications = applications.OrderBy(searchParams.OrderBy, searchParams.DescOrder);

            // The count runs before Skip and Take, so TotalRecords is the number of filtered
            // matches across all pages, not the size of this page.
            int totalRecords = await applications.CountAsync();
            // The page offset is PageNumber times PageSize, so PageNumber 3 with PageSize 10 skips
            // 30 rows and takes at most 10. The last page may return fewer rows.
            applications = applications.Skip(searchParams.PageNumber * searchParams.PageSize).Take(searchParams.PageSize);

            // Only this page's rows are loaded. Everything after this point works on in-memory
            // entities.
            List<TApplication> applicationList = await applications.ToListAsync();
            List<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>> applicationModels = new List<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>();

            // The converter is resolved from the service provider once and reused for every
            // application on the page.
            TModelConverter modelConverter = this.ServiceProvider.GetService<TModelConverter>();
            // The applications are handled one at a time, and each step is awaited before the next
            // starts. The result list therefore keeps the query's sort order.
            foreach (var application in applicationList)
            {
                // The converter builds the ApplicationModel from the entity. The wrapper's
                // Application is filled in further below with subscription info, which the
                // converter does not supply.
                var applicationModel = modelConverter.Convert(application);
                // The id is copied into a local so that the predicate on the next line captures a
                // plain Guid and not the entity.
                var appId = application.Id;
                // This looks for a default origin subscription whose Passeport inherits from, or
                // equals, the Application role for this application's id. It yields null when none
                // exists.
                SubscriptionSpecifier? subscriptionSpecifier = await this.TryGetDefaultOriginSubscriptionSpecifierAsync(o => o.Passeport.InheritsOrEquals(EngineRoles.Application, appId));
                // A transform lambda for detailed access models is built only when a specifier was
                // found. Otherwise null is passed, and the access manager handles the missing
                // transform itself.
                var transformLambda = subscriptionSpecifier.HasValue ? await this.TransformSubscriptionSpecifierToDetailedModelLambdaAsync(subscriptionSpecifier.Value) : null;
                // Access info is gathered for this application as the agent. No mandator agent ids
                // are given, and the service's current default origin mandator is used for
                // discovery. The result replaces SubscriptionsInfo on the converted model.
                applicationModel.Application.SubscriptionsInfo = await this.SubscriptionAccessManager
                    .GetSubscriptionAccessesInfoByAgentIdAsync(
                        agentId: appId,
                        includedMandatorAgentIds: null,
                        discoveryMandator: this.CurrentDefaultOrgnMandator,
                        transformToSubscriptionAccessModelLambda: transformLambda);

                // The model is added only after its SubscriptionsInfo has been filled in. A
                // failure in any earlier await ends the whole search, so no partial page is
                // returned.
                applicationModels.Add(applicationModel);
            }

            // PagesCount rounds up: 45 records with PageSize 20 gives ceil(2.25) = 3 pages.
            // CurrentPage echoes the zero-based PageNumber the caller sent.
            return new PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>()
            {
                Data = applicationModels,
                Status = PaginatedSearchResponseStatus.Success,
                TotalRecords = totalRecords,
                CurrentPage = searchParams.PageNumber,
                PageSize = searchParams.PageSize,
                PagesCount = (int)Math.Ceiling(totalRecords / (double)searchParams.PageSize)
            };
        }
    }
    partial class EngineBusinessService<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TMailFormatter, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
        where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TMailFormatter : EngineMailFormatter<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {

    }
}
