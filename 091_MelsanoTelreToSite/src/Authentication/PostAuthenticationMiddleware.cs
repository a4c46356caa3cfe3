/*
 * Binds the engine's generic post-authentication middleware to the site's own services, entities,
 * models and enum types. It adds no behavior: the class body holds only a constructor that
 * forwards its dependencies to the base.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Api.Subscriptions;
using Melsano.TelreTo.Api.Users;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Authentication;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.TelreTo.Site.ParentIntegration;

namespace Melsano.TelreTo.Site.Authentication
{
    /// <summary>
    /// The twenty-seven type arguments bind by position, so their order must follow the base
    /// class's type parameter list exactly.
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
        ErrorCodesV2,
        Roles,
        RootRoles,
        Permissions
    >
    {
        /// <summary>
        /// Receives eight dependencies and passes all of them to the base constructor in the same
        /// order. The logger is typed to this class, so log categories carry the site's middleware
        /// name rather than the engine's.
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
}
