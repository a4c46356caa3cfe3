/*
 * Sets up the engine's global MVC configuration when MvcOptions are built. The two engine filters
 * are added first, then every filter from MelsanoSpaOptions in its listed order, and then a named
 * cache profile is set. The generic parameters are passed through unchanged to close the
 * initialization filter's type; the configurator uses none of them otherwise.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// The engine's MVC options: the business service is initialized for each engine controller action, invalid models
/// are answered with 400, the site's filters (<see cref="MelsanoSpaOptions.Filters"/>) are added, and the theme
/// assets cache profile is defined.
/// </summary>
internal class MvcConfigurator<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
    TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes,
    TRoles, TRootRoles, TPermissions> : IConfigureOptions<MvcOptions>
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
        TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles,
        TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // Its Value is read only when Configure runs, so the site filters used are the ones configured
    // by that time.
    private readonly IOptions<MelsanoSpaOptions> spaOptions;

    public MvcConfigurator(IOptions<MelsanoSpaOptions> spaOptions)
    {
        this.spaOptions = spaOptions;
    }

    public void Configure(MvcOptions options)
    {
        // Added by type, so MVC creates the filter itself and resolves its constructor arguments
        // from the services.
        options.Filters.Add<InitializeBusinessControllerFilter<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData,
            TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes,
            TEntityTypes, TRoles, TRootRoles, TPermissions>>();
        // Among filters of the same kind and order, global filters run in the order they were
        // added, so this one follows the initialization filter.
        options.Filters.Add<ValidateModelStateAttribute>();
        foreach (var filter in spaOptions.Value.Filters)
        {
            // Site filters come after the two engine filters and keep their listed order.
            options.Filters.Add(filter);
        }
        // 24 * 60 * 60 = 86400 seconds, so responses that use this profile are cached for one day.
        options.CacheProfiles[EngineConstants.CacheProfiles.ThemeAssets] = new CacheProfile { Duration = 24 * 60 * 60 };
    }
}
