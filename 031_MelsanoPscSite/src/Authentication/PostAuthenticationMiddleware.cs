/*
 * Binds the engine's generic post-authentication middleware to this site's concrete business
 * service, repository, database context, authorization, subscription mapper and cache, and
 * parent-integration helper, together with its entity, model and enum types. It adds no behaviour
 * of its own, so everything the middleware does comes from the base class. The constructor takes
 * the dependencies from dependency injection and hands each one straight to the base class.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Subscriptions;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.ParentIntegration;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Authentication;
using Microsoft.Extensions.Logging;


namespace Melsano.Psc.Site.Authentication;

public class PostAuthenticationMiddleware : EnginePostAuthenticationMiddleware<
    BusinessService,
    EntitiesRepository,
    AppDbContext,
    RoleAuthorizationService,
    SubscriptionMapper,
    SubscriptionCache,
    ParentIntegrationHelper,
    Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
    SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
    EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions> {

    /// <summary>
    /// Passes the parameters to the base constructor by position, so their order in the base call
    /// has to match the base signature.
    /// </summary>
    public PostAuthenticationMiddleware(
        EntitiesRepository entitiesRepository,
        ILogger<PostAuthenticationMiddleware> logger,
        ParentIntegrationHelper parentIntegrationHelper,
        BusinessService businessService,
        Microsoft.Extensions.Options.IOptions<Melsano.Spa.Engine.MelsanoSpaOptions> spaOptions,
        Microsoft.Extensions.Options.IOptions<Melsano.Spa.Engine.Configuration.GeneralConfig> generalConfig,
        Microsoft.Extensions.Caching.Memory.IMemoryCache memoryCache,
        SubscriptionCache subscriptionCache)
        : base(entitiesRepository, logger, parentIntegrationHelper, businessService, spaOptions, generalConfig, memoryCache, subscriptionCache) {
    }
}
