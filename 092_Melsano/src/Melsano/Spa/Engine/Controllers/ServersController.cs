/*
 * Lists the servers that currently count as alive. A GET, marked with the View permission
 * attribute, computes a cutoff from the injected clock and the health-check settings. It then asks
 * the database, through the app DbContext, for servers whose last heartbeat is at or after that
 * cutoff, and converts each one to a ServerSummary with the model converter. Unlike the business
 * controllers, it derives directly from ControllerBase and reads the DbContext itself instead of
 * going through a business service. Its generic parameter list mirrors theirs, so the same
 * concrete types plug in.
 */
using Melsano.Abstractions;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Servers;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// [ApiController] turns on the framework's automatic model-state checks and binding-source
/// inference for this controller; every action sits under api/servers.
/// </summary>
[ApiController, Route("api/servers")]
public class ServersController<
    // business service
    TBusinessService,

    // persistence
    TEntitiesRepository, TAppDbContext,

    // support services
    TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter,
    TParentIntegrationHelper,

    // entities
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,

    // models
    TSubscriptionData,
    TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,

    // enums
    TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : ControllerBase
    where TBusinessService : class, Business.IBusinessService<
        // entities
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        // models
        TSubscriptionData,
        TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        //enums
        TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext,
        // entities
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        // attributes
        TAuthorizationData, TRootAuthorizationData,
        // enums
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<
        // entities
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        // attributes
        TAuthorizationData, TRootAuthorizationData,
        // enums
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper,
        // entities
        TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
        // data
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
        // enums
        TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<
        // entities
        TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
        // data
        TAuthorizationData, TRootAuthorizationData,
        // enums
        TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext,
        // entities
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        // attributes
        TAuthorizationData, TRootAuthorizationData,
        // enums
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<
        // entities
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        // data
        TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        // enums
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : ParentIntegration.EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
        // entities
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        // data
        TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        // enums
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : Api.Subscriptions.EngineSubscriptionModel, new()
    where TUserData : Api.Users.EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : Api.Users.EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : Api.Authorization.EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : Api.Authorization.EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : Api.Authorization.EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, Api.Authorization.ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Turns server entities into ServerSummary models.
    private readonly TModelConverter mc;
    private readonly TAppDbContext appDbContext;
    // Supplies the current time, so the liveness cutoff follows whatever time source is registered
    // rather than the system clock directly.
    private readonly ITimeProvider timeProvider;
    // Read through Value on every request, so the cutoff uses the MaxSkippedHeartbeats and
    // IntervalOnSuccess values bound to HealthCheckConfig.
    private readonly IOptions<HealthCheckConfig> healthCheckConfig;

    public ServersController(TModelConverter mc, TAppDbContext appDbContext, ITimeProvider timeProvider, IOptions<HealthCheckConfig> healthCheckConfig)
    {
        this.mc = mc;
        this.appDbContext = appDbContext;
        this.timeProvider = timeProvider;
        this.healthCheckConfig = healthCheckConfig;
    }

    [RequirePermission(CommonPermissions.View)]
    [HttpGet]
    public async Task<IEnumerable<ServerSummary>> Get()
    {
        // The cutoff is the allowed number of missed heartbeats times the success interval,
        // subtracted from now. For example, with MaxSkippedHeartbeats 3 and IntervalOnSuccess 30
        // seconds at 12:00:00, minDate is 11:58:30. A server last heard from at 11:58:30 is
        // listed, and one at 11:58:29 is not. A zero in either setting makes the cutoff equal to
        // now, so only servers with a heartbeat not earlier than the current instant remain.
        var minDate = timeProvider.Now - healthCheckConfig.Value.MaxSkippedHeartbeats * healthCheckConfig.Value.IntervalOnSuccess;

        // The Where runs in the database, comparing against the cutoff converted to a UTC DateTime
        // to match the LastHeartbeatUtc column. ToListAsync loads the matches, and ToModel then
        // runs in memory over that list. The returned Select is lazy and is enumerated when the
        // result is serialised.
        return
            (await appDbContext.Servers
                .Where(s => s.LastHeartbeatUtc >= minDate.UtcDateTime)
                .ToListAsync())
            .Select(s => mc.ToModel(s));
    }
}
