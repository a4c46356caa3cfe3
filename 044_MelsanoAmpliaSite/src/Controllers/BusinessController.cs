/*
 * Closes the generic EngineBusinessController over this site's own entity, model, role and
 * permission types, so each site controller only needs a BusinessService. Derived controllers
 * reach it through the inherited BusinessService member and do their own per-entity permission
 * checks.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine.Controllers;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// Abstract, so it is never routed on its own; the constructor just forwards the service to the
/// engine base.
/// </summary>
public abstract class BusinessController(BusinessService businessService)
    : EngineBusinessController<
        BusinessService,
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
        Permissions
    >(businessService);
