/*
 * Exposes two administrative endpoints under api/admin. One issues an access ticket for the
 * /hangfire path and returns it both as a cookie limited to that path and as the JSON response
 * body. The other asks the business service to normalize data protection keys. Dependencies arrive
 * through the constructor and are kept in readonly fields. Neither action reads request data or
 * depends on the other, so no call order is needed.
 */
using System.Threading.Tasks;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// The ManageSubscription requirement is declared once for the whole controller, and each action
/// below adds its own ViewAccess attribute.
/// </summary>
[RequirePermission(CommonPermissions.ManageSubscription)]
[Route("api/admin")]
public class AdminController<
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
    TBlobStorageFolders> : Controller
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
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
    where TUserData : Api.Users.EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : Api.Users.EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : Api.Authorization.EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : Api.Authorization.EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : Api.Authorization.EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, Api.Authorization.ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Source of the ticket string handed out by GetHangfireDashboardTicket.
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly TAppDbContext dbContext;
    private readonly TBusinessService businessService;

    // The ASP.NET Core controller activator resolves these parameters from the service container.
    // They are stored as given, with no null checks.
    public AdminController(IAccessTicketProvider accessTicketProvider, TAppDbContext dbContext, TBusinessService businessService)
    {
        this.accessTicketProvider = accessTicketProvider;
        this.dbContext = dbContext;
        this.businessService = businessService;
    }

    [RequirePermission(CommonPermissions.ViewAccess)]
    [HttpGet("hangfire-ticket")]
    public ActionResult GetHangfireDashboardTicket()
    {
        // The path passed to Issue is the same as the cookie path set below, so the ticket is
        // issued for the same area the browser will send it to.
        string ticket = accessTicketProvider.Issue("/hangfire");

        // Setting Path to /hangfire makes the browser send this cookie only with requests under
        // that path, so it does not go along with api/admin calls. All other CookieOptions keep
        // their defaults.
        Response.Cookies.Append("hangfire_ticket", ticket, new CookieOptions
        {
            Path = "/hangfire"
        });

        // The same ticket is also returned in the body as a JSON string literal; for example, a
        // ticket abc is written as "abc".
        return Json(ticket);
    }

    [RequirePermission(CommonPermissions.ViewAccess)]
    [HttpPost("normalize-data-protection-keys")]
    public async Task<IActionResult> NormalizeDataProtectionKeys()
    {
        // The flag is passed as true. The call is awaited before Ok, so an empty 200 response
        // means the normalization has finished. Any exception from the call propagates instead of
        // producing Ok.
        await businessService.NormalizeDataProtectionKeysAsync(true);
        return Ok();
    }
}
