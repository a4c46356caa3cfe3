/*
 * Binds the engine's generic post-authentication middleware to this site's concrete services,
 * repository, database context, entities, models and enums. The class adds no state or logic of
 * its own, so everything it does is done by EnginePostAuthenticationMiddleware.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Authentication;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Authentication;

/// <summary>
/// The engine's post-authentication step on this site's types (the middleware Startup hands to
/// AddMelsanoSpa).
/// </summary>
public class PostAuthenticationMiddleware : EnginePostAuthenticationMiddleware<
    BusinessService,
    EntitiesRepository,
    AppDbContext,
    RoleAuthorizationService,
    SubscriptionMapper,
    SubscriptionCache,
    ParentIntegrationHelper,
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
    ErrorCodes,
    Roles,
    RootRoles,
    Permissions
>
{
    /// <summary>
    /// Every dependency is resolved from the container and handed to the base constructor
    /// unchanged, in the order the base declares them. Any change to the type arguments or the base
    /// constructor must be matched here, or the class will not compile.
    /// </summary>
    public PostAuthenticationMiddleware(
        EntitiesRepository entitiesRepository,
        ILogger<PostAuthenticationMiddleware> logger,
        ParentIntegrationHelper parentIntegrationHelper,
        BusinessService businessService,
        IOptions<Melsano.Spa.Engine.MelsanoSpaOptions> spaOptions,
        IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
        IMemoryCache memoryCache,
        SubscriptionCache subscriptionCache
    ) : base(entitiesRepository, logger, parentIntegrationHelper, businessService, spaOptions, generalConfig, memoryCache, subscriptionCache) { }
}
