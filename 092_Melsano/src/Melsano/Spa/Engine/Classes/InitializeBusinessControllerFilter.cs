/*
 * Runs before each MVC action. When the controller derives from the engine's business controller,
 * closed over these same type arguments, the filter initializes that controller's business service
 * with the agent and subscription read from the current HTTP context. Only after that does it let
 * the action run.
 */
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Controllers;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Melsano.Spa.Engine.Classes;

/// <summary>
/// The type parameters and constraints match those of the business service so that the closed
/// controller type tested below can be named. A controller closed over any other set of type
/// arguments will not match the pattern.
/// </summary>
internal class InitializeBusinessControllerFilter<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
    TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions> : IAsyncActionFilter
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, TAgent, new()
    where TApplication : class, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, TAgent, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : Api.Subscriptions.EngineSubscriptionModel, new()
    where TUserData : Api.Users.EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : Api.Users.EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : Api.Authorization.EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : Api.Authorization.EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : Api.Authorization.EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, Api.Authorization.ISubscriptionAccessDetailedModel<TSubscriptionModel>, new() {

    // Initialization is awaited before next(), so the action body already sees a service bound to
    // this request's agent and subscription. If InitializeAsync throws, next() is never reached
    // and the action does not run.
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next) {
        // The match is on one exact closed base type. Subclasses of it match, but the same generic
        // controller closed over different type arguments does not.
        if (context.Controller is EngineBusinessController<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
                TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes,
                TEntityTypes, TRoles, TRootRoles, TPermissions> controller) {

            await controller.BusinessService.InitializeAsync(context.HttpContext.GetAgent<TAgent>(), context.HttpContext.GetRequestSubscription());
        }

        // Reached for every controller, matching or not, so controllers outside the business
        // hierarchy pass through unchanged.
        await next();
    }

}
