/*
 * Plugs this site's entity, model and enum types into the engine's generic parent-integration
 * helper, and adds copying of a subscription's name and alias from the parent server's model. The
 * constructor only forwards its dependencies to the base. Both creating a new subscription and
 * refreshing an existing one go through FillSubscriptionFromParentAsync, so they fill the same
 * fields.
 */
using System;
using System.Threading.Tasks;
using Grant.Id.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Api.Subscriptions;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.ParentIntegration;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.ParentIntegration;

/// <summary>
/// Define a forma que o App consumirá o server pai
/// </summary>
public class ParentIntegrationHelper : EngineParentIntegrationHelper<
    EntitiesRepository,
    AppDbContext,
    RoleAuthorizationService,
    SubscriptionMapper,
    SubscriptionCache,
    Subscription,
    Agent,
    User,
    Application,
    SubscriptionAccess,
    ApplicationKey,
    SubscriptionModel,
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
    public ParentIntegrationHelper(
        IOptions<ParentConfig> configuration,
        IOptions<GeneralConfig> generalConfig,
        IGrantIdSubscription grantIdSubscription,
        SubscriptionCache subscriptionCache,
        IServiceProvider serviceProvider,
        RoleAuthorizationService roleAuthorizationService)
        : base(configuration, generalConfig, grantIdSubscription, subscriptionCache, serviceProvider, roleAuthorizationService)
    {
    }

    /// <summary>
    /// Builds an empty Subscription and fills it through the same path used for updates, so new and
    /// refreshed subscriptions end up with the same fields.
    /// </summary>
    public override async Task<Subscription> CreateInstanceFromParentSubscriptionAsync(SubscriptionModel data)
    {
        var sub = new Subscription();
        // This is a virtual call, so it reaches the override below and any further override in a
        // subclass.
        await FillSubscriptionFromParentAsync(sub, data);
        return sub;
    }

    public override async Task FillSubscriptionFromParentAsync(Subscription sub, SubscriptionModel data)
    {
        // The base fill runs first; Name and Alias are assigned afterwards, so these two values
        // override anything the base step may have written to them.
        await base.FillSubscriptionFromParentAsync(sub, data);
        
        sub.Name = data.Name;
        sub.Alias = data.Alias;
    }    
}
