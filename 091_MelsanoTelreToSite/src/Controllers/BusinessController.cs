/*
 * Closes the engine's generic business controller over this site's entity, model, role and
 * permission types, giving site controllers one shared base.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Api.Subscriptions;
using Melsano.TelreTo.Api.Users;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine.Controllers;

namespace Melsano.TelreTo.Site.Controllers;

public abstract class BusinessController : EngineBusinessController<
    Business.BusinessService,
    Subscription,
    Agent,
    User,
    Application,
    SubscriptionAccess,
    ApplicationKey,
    SubscriptionData,
    SubscriptionModel,
    UserData,
    UserModel,
    AuthorizationData,
    RootAuthorizationData,
    SubscriptionAccessModel,
    SubscriptionAccessDetailedModel,
    EventTypes,
    EntityTypes,
    Roles,
    RootRoles,
    Permissions>
{
    /// <summary>
    /// Derived controllers pass the business service here; CertificatesController later reaches it
    /// through BusinessService.
    /// </summary>
    public BusinessController(Business.BusinessService businessService) : base(businessService)
    {
    }
}
