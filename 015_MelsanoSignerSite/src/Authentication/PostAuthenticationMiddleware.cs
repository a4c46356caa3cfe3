/*
 * Binds the engine's generic post-authentication middleware to the site's concrete business,
 * repository, entity, model and enum types, so all behaviour comes from
 * EnginePostAuthenticationMiddleware. If any of these site types changes, the type argument list
 * must still match the base class's parameters in order.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.ParentIntegration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Authentication;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Authentication;

/// <summary>
/// The engine's post-authentication step (agent and subscription accesses of the signed-in user) bound to the site's types.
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
    Permissions>
{
    /// <summary>
    /// Only forwards its dependencies to the base, in the same order. The logger is typed to this
    /// class, so log entries carry its name as their category.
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
