/*
 * Registers the engine's services with the dependency injection container and adds three
 * application-builder extensions that put the engine's middleware into the request pipeline.
 * AddEngineServices takes the host's concrete entity, model and service types as generic arguments
 * and closes the engine's generic services over them, so one call wires a whole
 * application-specific type set. It must run while services are configured, before the Use*
 * methods are called while the pipeline is built, because those methods pull in middleware that
 * only AddEngineServices registers.
 */
#nullable enable

using Melsano.Abstractions;
using Melsano.Pki;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;


using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.AspNetCore.Builder;


namespace Microsoft.Extensions.DependencyInjection;


/// <summary>
/// The generic constraints on AddEngineServices tie every type argument to the matching engine base
/// class or interface, so a mismatched set fails at compile time rather than when the container
/// first resolves a service.
/// </summary>
public static class MelsanoServicesServiceCollectionExtensions
{
#region snippet_RegistrationMethod
    /// <summary>
    /// This method registers singleton services of type EngineXxxService&lt;&gt;
    /// and scoped services of type IXxxMiddleware that require
    /// classes from <typeparamref name="TSubscription"/> and the other generic parameters
    /// that were set at this startup.
    /// </summary>
    public static IServiceCollection AddEngineServices<
        TBusinessService,
        TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
        TMailFormatter, TModelConverter,
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions,
        TBlobStorageFolders
        >(
        this IServiceCollection services)

        where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>

        where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

        where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

        where TRoleAuthorizationService : EngineRoleAuthorizationService<
        TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
        TEntityTypes, TRoles, TRootRoles, TPermissions>

        where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEntityTypes, TRoles, TRootRoles>

        where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

        where TMailFormatter : EngineMailFormatter<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

        where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>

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
        // singletons
        services.AddSingleton<TSubscriptionCache>();
        // The formatter and converter are registered under their own concrete types, not an
        // interface, so consumers inject the closed generic type itself, and one instance is
        // shared for the application's lifetime.
        services.AddSingleton<TMailFormatter>();
        services.AddSingleton<TModelConverter>();
        // TryAddSingleton adds this mapping only if no ITimeProvider is registered yet, so a host
        // that registers its own time provider before calling this method keeps it, for example a
        // fixed clock in tests.
        services.TryAddSingleton<ITimeProvider, SystemTimeProvider>();
        services.AddSingleton<Melsano.Pki.ILogger, NetCorePkiLogger>();
        services.AddSingleton<IExecutionLocator, ExecutionLocator>();
        services.AddSingleton<IAccessTicketProvider, AccessTicketProvider>();
        services.AddSingleton<IDownloadLinkProvider, DownloadLinkProvider>();
        services.AddSingleton<ICaptchaTicketProvider, CaptchaTicketProvider>();
        services.AddSingleton<IMailSender, MailSender>();
        services.AddSingleton<IResourceLoader, ResourceLoader>();
        services.AddSingleton<IAppTokenProvider, AppTokenProvider>();
        // The asset loader is closed over TBlobStorageFolders, which has no constraint here, so
        // any type the host passes is accepted at this point.
        services.AddSingleton<ICustomizableAssetLoader, CustomizableAssetLoader<TBlobStorageFolders>>();
        services.AddSingleton<IThemeProvider, EngineThemeProvider>();
        services.AddSingleton<IStringLocalizerHelper, EngineStringLocalizerHelper>();
        services.AddSingleton<ISymmetricEncryptor, SymmetricEncryptor>();
        services.AddSingleton<ITranslationFileProvider, TranslationFileProvider>();
        services.AddSingleton<ISystemInfoProvider, EngineSystemInfoProvider>();
        services.AddSingleton<IMimeTypeService, MimeTypeService>();
        services.AddSingleton<IJobScheduler, HangfireJobScheduler>();
        // One health monitor instance is built over the same database context and entity types as
        // the rest of the registration.
        services.AddSingleton<IHealthMonitor, EngineHealthMonitor<TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>>();


        // scoped
        services.AddScoped<TBusinessService>();
        // The three middleware interfaces are scoped, so each request scope gets its own instance;
        // UseApiCatchall, UseSpaWrapper and UseSpaMethodFilter below depend on these
        // registrations.
        services.AddScoped<IApiCatchallMiddleware, ApiCatchallMiddleware>();
        services.AddScoped<ISpaWrapperMiddleware, SpaWrapperMiddleware>();
        services.AddScoped<ISpaMethodFilterMiddleware, SpaMethodFilterMiddleware>();
        // The registry is closed over the same repository and database context types that the
        // subscription cache uses.
        services.AddScoped<IChallengeVerificationRegistry, ChallengeVerificationRegistry<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>>();
        services.AddScoped<IRootAuthenticationService, RootAuthenticationService<TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TEntityTypes, TErrorCodes, TRoles, TRootRoles>>();
        services.AddScoped<IUploadService, EngineUploadService<TBlobStorageFolders>>();
        // AddScoped appends rather than replaces, so this check sits beside any other IHealthCheck
        // registrations, and all of them are returned when the container is asked for
        // IEnumerable<IHealthCheck>.
        services.AddScoped<IHealthCheck, BlobStorageHealthCheck>();
        // TryAddScoped leaves an existing registration in place, so a host that wants its own
        // default page parameters or captcha service must register it before calling this method.
        services.TryAddScoped<ISpaDefaultPageParametersProvider, EngineSpaDefaultPageParametersProvider>();
        services.TryAddScoped<ICaptchaService, CaptchaService<TErrorCodes>>();
        // The captcha service calls the providers' verification APIs through IHttpClientFactory.
        services.AddHttpClient();

        // misc
        services.AddTransient<JwtAuthorityRedirectingMessageHandler>();

        // The same collection is returned so further registration calls can be chained.
        return services;
    }
#endregion


    /// <summary>
    /// The order in which the host calls the Use* methods sets the order in which their middleware
    /// runs on each request.
    /// </summary>
    public static IApplicationBuilder UseApiCatchall(this IApplicationBuilder app)
    {
        // The interface type is passed, so the pipeline needs the scoped registration made in
        // AddEngineServices to obtain an instance.
        return app.UseMiddleware<IApiCatchallMiddleware>();
    }


    public static IApplicationBuilder UseSpaWrapper(this IApplicationBuilder app)
    {
        // Depends on the ISpaWrapperMiddleware registration from AddEngineServices.
        return app.UseMiddleware<ISpaWrapperMiddleware>();
    }


    public static IApplicationBuilder UseSpaMethodFilter(this IApplicationBuilder app)
    {
        // Depends on the ISpaMethodFilterMiddleware registration from AddEngineServices.
        return app.UseMiddleware<ISpaMethodFilterMiddleware>();
    }
}
