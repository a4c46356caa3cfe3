/*
 * Resolves display names for a batch of entity references in one request, so a client can label
 * many type-and-id pairs at once. BulkGet walks the request items in order and builds exactly one
 * response item per input, copying Type and Id and filling Name. The root administration entry
 * gets a fixed name without any lookup. Every other item is fetched through the business service,
 * checked for View permission unless it is a user, and then named by the service. Missing
 * entities, ApiException and ForbiddenException failures are logged and give a null Name instead
 * of failing the batch, while any other exception ends the whole request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Melsano.Spa.Api.Entities;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// Closing all these type parameters selects the concrete entity, model and enum types the endpoint
/// works with. In the body only TEntityTypes, TUser, TPermissions and TErrorCodes appear; the rest
/// exist to satisfy the base controller and the constraints below. The business service given to
/// the constructor is handed to the base class and read back as BusinessService.
/// </summary>
public class EntityLookupController<TBusinessService,
                                    TEntitiesRepository,
                                    TAppDbContext,
                                    TRoleAuthorizationService,
                                    TSubscriptionMapper,
                                    TSubscriptionCache,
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
                                    TBlobStorageFolders> : EngineBusinessController<TBusinessService,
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
                                                                                    TPermissions>
    where TBusinessService : class, IBusinessService<TSubscription,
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
                                                    TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext,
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
    where TAppDbContext : EngineDbContext<TSubscription,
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
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper,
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
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription,
                                                            TAgent,
                                                            TApplication,
                                                            TSubscriptionAccess,
                                                            TApplicationKey,
                                                            TAuthorizationData,
                                                            TRootAuthorizationData,
                                                            TEntityTypes,
                                                            TRoles,
                                                            TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository,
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
    where TModelConverter : EngineModelConverter<TSubscription,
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
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository,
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
    where TAgent : class, IAgent<TSubscription,
                                TSubscriptionAccess,
                                TEntityTypes,
                                TRoles,
                                TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent,
                        IApplication<TSubscription,
                                    TSubscriptionAccess,
                                    TEntityTypes,
                                    TRoles,
                                    TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription,
                                                TAgent,
                                                TApplication,
                                                TSubscriptionAccess,
                                                TEntityTypes,
                                                TRoles,
                                                TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel,
                                            ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    private readonly IAuthorizationService authService;
    private readonly ILogger<EntityLookupController<TBusinessService,
                                                    TEntitiesRepository,
                                                    TAppDbContext,
                                                    TRoleAuthorizationService,
                                                    TSubscriptionMapper,
                                                    TSubscriptionCache,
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
                                                    TBlobStorageFolders>> logger;

    public EntityLookupController(TBusinessService businessService, IAuthorizationService auth,
                                    ILogger<EntityLookupController<
                                                TBusinessService,
                                                TEntitiesRepository,
                                                TAppDbContext,
                                                TRoleAuthorizationService,
                                                TSubscriptionMapper,
                                                TSubscriptionCache,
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
                                                TBlobStorageFolders>> logger) : base(businessService)
    {
        // Used inside BulkGet for per-entity permission checks. The required View permission is
        // checked in code against each entity after it is loaded, so one request can mix entities
        // the caller may and may not see.
        this.authService = auth;
        // Logger typed to this closed generic controller. BulkGet writes missing and forbidden
        // entities here at Debug level and ApiException failures at Error level.
        this.logger = logger;
    }

    [HttpPut("/api/entities/bulk-lookup")]
    [Authorize(Policy="HasBasicPermissions")]
    public async Task<IEnumerable<LookupResponseItem<TEntityTypes>>> BulkGet([FromBody] IEnumerable<LookupRequestItem<TEntityTypes>> items)
    {
        // Collects results in request order. With an empty input the loop does not run and an
        // empty list is returned. Duplicate request items are each looked up again and each
        // produce their own response item.
        List<LookupResponseItem<TEntityTypes>> response = new();
        // Each item is handled on its own, so one entity that cannot be named leaves the others
        // unaffected. For example, a request for one existing visible entity and one missing
        // entity returns two items: the first with its name and the second with Name null.
        foreach(var item in items)
        {
            // Set in every branch and left null in each failure branch. A null Name in the
            // response is the only sign that the name could not be resolved, whether the entity
            // was missing, not viewable or failed to load.
            string? name;
            // The Administration value of CommonEntityTypes is turned into the application's own
            // TEntityTypes by TransformEnum so that it can be compared with each request item's
            // Type.
            TEntityTypes adminType = CommonEntityTypes.Administration.TransformEnum<CommonEntityTypes, TEntityTypes>();
            // Both conditions must hold. An Administration item with any other Id, or another type
            // whose Id equals the root specifier, falls through to the normal lookup path.
            if(item.Type.Equals(adminType) && item.Id == SubscriptionSpecifier.Root.Specifier)
            {
                // The root administration entry is answered with a fixed label. There is no call
                // to the business service and no permission check, so any caller who passes the
                // action's policy receives this name.
                name = "Admin";
            }
            else
            {
                // Only ApiException<TErrorCodes> and ForbiddenException are caught here. Any other
                // exception thrown by the lookup, the permission check or GetName escapes the loop
                // and fails the whole request, and the results already gathered are discarded.
                try
                {
                    // Loads the entity by its type and id. The result is the object that both the
                    // permission check and GetName operate on.
                    var entity = await BusinessService.GetEntityAsync(item.Type, item.Id);
                    // A null result counts as a failed lookup but is logged only at Debug level,
                    // and neither the permission check nor GetName runs for it.
                    if(entity is null)
                    {
                        // EntityId is a named placeholder of structured logging, so item.Id is
                        // recorded as a property of the log entry as well as formatted into the
                        // message.
                        logger.LogDebug("Could not get name of entity {EntityId}, since null was returned after calling GetEntityAsync", item.Id);
                        name = null;
                    }
                    else
                    {
                        // A runtime type test: only instances of the closed TUser type skip the
                        // check. Any entity that is not a TUser instance still needs View
                        // permission, converted to TPermissions by TransformEnum.
                        if(entity is not TUser)
                        {
                            //Users are publicly known, so no authorization is required to show the user's name
                            await authService.RequirePermissionAsync(this.User, entity, CommonPermissions.View.TransformEnum<CommonPermissions, TPermissions>());
                        }
                        // The name is derived by the business service from the item's type and the
                        // loaded entity. This line is reached only when the entity exists and, for
                        // non-users, the View check returned without throwing.
                        name = BusinessService.GetName(item.Type, entity);
                    }
                }
                catch (ApiException<TErrorCodes> ex)
                {
                    // Unlike missing or forbidden entities, ApiException failures are logged at
                    // Error level with the exception attached. The item is still returned, with a
                    // null Name.
                    logger.LogError(ex, "Could not get name of entity {EntityId}", item.Id);
                    name = null;
                }
                catch (ForbiddenException ex)
                {
                    // Logged only at Debug level. A caller without View permission receives the
                    // same null Name as for a missing entity, so the response does not tell the
                    // two cases apart.
                    logger.LogDebug(ex, "Could not get name of entity {EntityId} because the user is not authorized to do so", item.Id);
                    name = null;
                }
                
            }
            // Echoes the request's Type and Id so the client can match each result to its request
            // item, even when items repeat or names are null.
            response.Add(new LookupResponseItem<TEntityTypes>{Type = item.Type, Id = item.Id, Name = name});
        }
        // The list holds exactly as many items as the request, in the same order, because every
        // path through the loop body adds exactly one item.
        return response;
    }
}
