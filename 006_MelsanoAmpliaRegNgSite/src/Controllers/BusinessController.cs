/*
 * Binds the engine's generic EngineBusinessController to this site's business service, entity,
 * data, model and permission types, so site controllers can derive from one non-generic base.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Controllers;

namespace Melsano.AmpliaRegNg.Site.Controllers;

/// <summary>
/// The type arguments must follow the order EngineBusinessController declares; the inline comments
/// group them by layer.
/// </summary>
public abstract class BusinessController(BusinessService businessService) : EngineBusinessController<
    // BusinessService type
    BusinessService,
    // Service-layer classes
    Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
    // DAO-layer classes
    SubscriptionData, SubscriptionModel,
    UserData, UserModel,
    AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
    // API-exposed permission enums
    EventTypes, EntityTypes, Roles, RootRoles, Api.Permissions>(businessService)
{
}
