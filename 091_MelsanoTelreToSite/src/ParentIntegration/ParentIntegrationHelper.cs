/*
 * Adapts the generic engine parent-integration base to this site's concrete entity, model, role,
 * permission and error types, and passes every injected dependency straight to the base
 * constructor. Its two overrides build a site Subscription from a parent SubscriptionModel.
 * Creation allocates an empty entity and hands it to the fill step. The fill step runs the base
 * fill and then copies Name and Alias.
 */
using Grant.Id.Client;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Api.Subscriptions;
using Melsano.TelreTo.Api.Users;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.ParentIntegration;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.ParentIntegration;

public class ParentIntegrationHelper(
    IOptions<ParentConfig> configuration,
    IOptions<GeneralConfig> generalConfig,
    IGrantIdSubscription grantIdSubscription,
    SubscriptionCache subscriptionCache,
    IServiceProvider serviceProvider,
    RoleAuthorizationService roleAuthorizationService)
    : EngineParentIntegrationHelper<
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
        ErrorCodesV2,
        Roles,
        RootRoles,
        Permissions>(configuration, generalConfig, grantIdSubscription, subscriptionCache, serviceProvider, roleAuthorizationService)
{
    public override async Task<Subscription> CreateInstanceFromParentSubscriptionAsync(SubscriptionModel data)
    {
        var sub = new Subscription();
        // The call goes through the virtual fill method, so any further override of
        // FillSubscriptionFromParentAsync also applies to newly created subscriptions.
        await FillSubscriptionFromParentAsync(sub, data);
        return sub;
    }

    public override async Task FillSubscriptionFromParentAsync(Subscription sub, SubscriptionModel data)
    {
        // The base fill runs first, so Name and Alias from the parent model are written last and
        // win if the base also sets those properties.
        await base.FillSubscriptionFromParentAsync(sub, data);
        sub.Name = data.Name;
        sub.Alias = data.Alias;
    }
}
