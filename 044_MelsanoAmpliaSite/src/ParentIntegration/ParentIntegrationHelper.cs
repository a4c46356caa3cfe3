/*
 * Adapts the engine's generic parent-integration helper to this site's concrete entity, model and
 * authorization types, and passes every injected service straight to the base constructor.
 * Subscriptions from the parent are built or refreshed by running the base fill step first and
 * then copying Name and Alias from the parent model.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.ParentIntegration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.ParentIntegration
{
    public class ParentIntegrationHelper : EngineParentIntegrationHelper<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache,
        Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData,
        SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions>
    {
        public ParentIntegrationHelper(IOptions<ParentConfig> configuration,
            IOptions<GeneralConfig> generalConfig,
            Grant.Id.Client.IGrantIdSubscription grantIdSubscription,
            SubscriptionCache subscriptionCache,
            System.IServiceProvider serviceProvider,
            RoleAuthorizationService roleAuthorizationService)
            : base(configuration, generalConfig, grantIdSubscription, subscriptionCache, serviceProvider, roleAuthorizationService)
        {
        }

        /// <summary>
        /// Starts from an empty Subscription and fills it through the overridable
        /// FillSubscriptionFromParentAsync, so new instances get exactly the same fill logic as
        /// refreshed ones.
        /// </summary>
        public override async Task<Subscription> CreateInstanceFromParentSubscriptionAsync(SubscriptionModel data)
        {
            var sub = new Subscription();
            await FillSubscriptionFromParentAsync(sub, data);
            return sub;
        }

        public override async Task FillSubscriptionFromParentAsync(Subscription sub, SubscriptionModel data)
        {
            await base.FillSubscriptionFromParentAsync(sub, data);
            // Name and Alias are set after the base call, so these values from the parent model
            // override anything the base step put in them.
            sub.Name = data.Name;
            sub.Alias = data.Alias;
        }
    }
}
