/*
 * Binds the engine's generic post-authentication middleware to this site's concrete types, so the
 * shared engine logic runs against the site's own business service, repository, database context,
 * entities, models and enum sets. The class adds no members and no behavior of its own, so all of
 * its work happens in the base class.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.ParentIntegration;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Authentication
{
    /// <summary>
    /// Type arguments bind to the base class's generic parameters by position, so their order must
    /// follow the base declaration exactly.
    /// </summary>
    public class PostAuthenticationMiddleware
        : EnginePostAuthenticationMiddleware<BusinessService, EntitiesRepository, AppDbContext, 
            RoleAuthorizationService, SubscriptionMapper, SubscriptionCache, ParentIntegrationHelper,
            Subscription, Agent, User, Entities.Application, SubscriptionAccess, ApplicationKey,
            SubscriptionData, SubscriptionModel,
            UserData, UserModel,
            AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, 
            EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions>
    {
        /// <summary>
        /// Takes eight dependencies and passes each one to the base constructor in the same order,
        /// keeping no field of its own.
        /// </summary>
        public PostAuthenticationMiddleware(EntitiesRepository entitiesRepository,
            ILogger<PostAuthenticationMiddleware> logger,
            ParentIntegrationHelper parentIntegrationHelper,
            BusinessService businessService,
            IOptions<MelsanoSpaOptions> spaOptions,
            IOptions<GeneralConfig> generalConfig,
            IMemoryCache memoryCache,
            SubscriptionCache subscriptionCache)
            : base(entitiesRepository, logger, parentIntegrationHelper, businessService,
                spaOptions, generalConfig, memoryCache, subscriptionCache)
        {
        }
    }
}
