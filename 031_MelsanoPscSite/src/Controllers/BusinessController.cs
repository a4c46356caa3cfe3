/*
 * Fixes the generic arguments of the engine's business controller to this site's entity, model,
 * event, role and permission types, so derived controllers get a typed BusinessService.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Api.Subscriptions;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine.Controllers;

namespace Melsano.Psc.Site.Controllers;

//do not change
public abstract class BusinessController : EngineBusinessController<BusinessService, Subscription, Agent, User, Application,
    SubscriptionAccess, ApplicationKey, SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData,
    RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, Roles,
    RootRoles, Permissions>
{
    /// <summary>
    /// Only forwards the service to the engine base.
    /// </summary>
    public BusinessController(BusinessService businessService) : base(businessService)
    {
    }
}
