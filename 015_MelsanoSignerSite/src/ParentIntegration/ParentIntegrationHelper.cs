/*
 * Builds and fills the site's Subscription entities from subscription models sent by the parent
 * identity server. It sits on a generic engine helper that is closed over the site's repository,
 * context, entity, model, role and permission types. Creating a subscription always goes through
 * the fill method, so any change to the fill applies to new and existing subscriptions alike.
 */
using Grant.Id.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.ParentIntegration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.ParentIntegration;

/// <summary>
/// Creates and fills organizations from the parent (identity server) subscriptions.
/// </summary>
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
        ErrorCodes,
        Roles,
        RootRoles,
        Permissions>(configuration, generalConfig, grantIdSubscription, subscriptionCache, serviceProvider, roleAuthorizationService)
{
    /// <summary>
    /// Starts from an empty Subscription and runs it through the same fill that updates existing
    /// ones, so a new instance never misses a field the fill sets.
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
        // Set after the base fill has run, so the parent's name is the final value even if the
        // base fill assigned one.
        sub.Name = data.Name;
    }
}
