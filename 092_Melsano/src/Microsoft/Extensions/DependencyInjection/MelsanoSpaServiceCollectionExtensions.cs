/*
 * Builds the dependency-injection setup for a generic single-page-application engine. One large
 * extension method registers these into an IServiceCollection: configuration, data protection,
 * Application Insights telemetry, MVC controllers with Newtonsoft JSON, static files,
 * localization, data storage, authentication, authorization, engine services, jobs, blob storage,
 * email, Swagger, command-line tools, rate limiting, security headers, HTTP logging and
 * OpenTelemetry. Apart from the first ApplicationManager step, each stage runs in its own try
 * block that rethrows a failure as an EngineStartupException naming that stage, so the first
 * failing stage stops every later registration. An ApplicationManager is found in the collection
 * or created, given the business service's assembly, and handed to the returned builder. A second
 * static class offers an overload that takes the collection twice and forwards to the first.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Hangfire;
using Hangfire.SqlServer;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.EmailSender.AwsSes;
using Melsano.Commons.EmailSender.SendGrid;
using Melsano.Commons.SecurityHeaders;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Controllers;
using Melsano.Spa.Engine.DataProtection;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Security;
using Melsano.Spa.Engine.Services;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.DependencyCollector;
using Microsoft.ApplicationInsights.Extensibility.EventCounterCollector;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.SpaServices.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using AspNetCoreRateLimit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using Microsoft.ApplicationInsights;
using Melsano.DataAnnotations;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.Http.Features.Authentication;
using Microsoft.AspNetCore.WebUtilities;
namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Provides extension methods for configuring and registering Melsano SPA services within an IServiceCollection for
/// dependency injection.
/// </summary>
/// <remarks>Use these extension methods to streamline the setup of Melsano SPA components in ASP.NET Core
/// applications, including controllers, authentication, authorization, data storage, and integration with parent
/// systems. These methods are typically called in the application's Startup or Program class to register all required
/// services for a Melsano SPA solution.</remarks>
public static class MelsanoSpaServiceCollectionExtensions
{
    /// <summary>
    /// Scans the descriptors already in the collection for one whose service type is exactly T and
    /// takes the last match, following the rule that the last registration wins when a single
    /// service is resolved. It returns that descriptor's ImplementationInstance, which is set only
    /// for registrations made with a ready object. With no match, or a match registered by type or
    /// factory, the result is null for a reference type T. Subclasses registered under other
    /// service types are not found, since only ServiceType is compared.
    /// </summary>
    private static T getServiceFromCollection<T>(IServiceCollection services)
    {
        return (T)services.LastOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance!;
    }

    /// <summary>
    /// Adds and configures Melsano SPA services, controllers, and authentication to the application's dependency
    /// injection container.
    /// </summary>
    /// <remarks>This method registers generic controllers for business operations, client management, and
    /// parent integration, and configures authentication and authorization using the provided settings. It is typically
    /// called during application startup as part of the dependency injection setup.</remarks>
    /// <typeparam name="TBusinessService">The type that implements the core business logic for entity operations.</typeparam>
    /// <typeparam name="TEntitiesRepository">The type representing the entity persistence repository.</typeparam>
    /// <typeparam name="TAppDbContext">The type of the application's Entity Framework database context.</typeparam>
    /// <typeparam name="TSubscription">The type representing a user subscription entity.</typeparam>
    /// <typeparam name="TAgent">The type representing an agent entity.</typeparam>
    /// <typeparam name="TUser">The type representing a user entity.</typeparam>
    /// <typeparam name="TApplication">The type representing an application entity.</typeparam>
    /// <typeparam name="TSubscriptionAccess">The type representing access rights for a subscription.</typeparam>
    /// <typeparam name="TApplicationKey">The type representing an API key for an application.</typeparam>
    /// <typeparam name="TSubscriptionData">The type representing data transfer object for subscriptions.</typeparam>
    /// <typeparam name="TSubscriptionModel">The type representing the model for subscription operations.</typeparam>
    /// <typeparam name="TUserData">The type representing data transfer object for users.</typeparam>
    /// <typeparam name="TUserModel">The type representing the model for user operations.</typeparam>
    /// <typeparam name="TAuthorizationData">The type representing authorization data for users.</typeparam>
    /// <typeparam name="TRootAuthorizationData">The type representing root-level authorization data.</typeparam>
    /// <typeparam name="TSubscriptionAccessModel">The type representing access rights in subscription model format.</typeparam>
    /// <typeparam name="TSubscriptionAccessDetailedModel">The type representing detailed subscription access information.</typeparam>
    /// <typeparam name="TEventTypes">The enum type representing event categories.</typeparam>
    /// <typeparam name="TEntityTypes">The enum type representing entity types.</typeparam>
    /// <typeparam name="TErrorCodes">The enum type representing error codes.</typeparam>
    /// <param name="services">The collection of service descriptors to which the Melsano SPA services and controllers will be added.</param>
    /// <param name="configuration">The application configuration containing settings required for authentication and authorization, such as configuration
    /// sections and connection strings.</param>
    /// <returns>An object that can be used to further configure Melsano SPA services and features, including authentication,
    /// authorization, and blob storage.</returns>
    /// <exception cref="EngineStartupException">Thrown if an error occurs while configuring any of the services.</exception>
    public static IMelsanoSpaBuilder AddMelsanoSpa<
        TBusinessService,
        TEntitiesRepository,
        TAppDbContext,
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscriptionCache,
        TMailFormatter,
        TModelConverter,
        TParentIntegrationHelper,
        TPostAuthenticationMiddleware,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TSubscriptionData,
        TSubscriptionModel,
        TUserData,
        TUserModel,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TSubscriptionAccessDetailedModel,
        TEventTypes,
        TEntityTypes,
        TErrorCodes,
        TRoles,
        TRootRoles,
        TPermissions,
        TBlobStorageFolders>(
            this IServiceCollection services,
            IConfiguration configuration,
            Action<MelsanoSpaOptions>? setupAction = null,
            Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
            Action<SqlServerStorageOptions>? hangfireSqlServerStorageSetupAction = null,
            Action<AuthenticationBuilder>? authenticationSetupAction = null,
            Func<HttpContext, string?>? authenticationSchemeSelector = null,
            Action<DataStorageBuilder<TAppDbContext>>? dataStorageSetupAction = null,
            Action<IEmailSenderBuilder>? emailSenderSetupAction = null)
        where TBusinessService : EngineBusinessService<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TMailFormatter,
            TModelConverter,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions,
            TBlobStorageFolders>
        where TEntitiesRepository : EngineEntitiesRepository<
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TAppDbContext : EngineDbContext<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TRoleAuthorizationService : EngineRoleAuthorizationService<
            TSubscriptionMapper,
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TSubscriptionMapper : EngineSubscriptionMapper<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TSubscriptionCache : EngineSubscriptionCache<
            TEntitiesRepository,
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TMailFormatter : EngineMailFormatter<
            TSubscription,
            TAgent,
            TSubscriptionAccess,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TModelConverter : EngineModelConverter<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TParentIntegrationHelper : EngineParentIntegrationHelper<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TPostAuthenticationMiddleware : EnginePostAuthenticationMiddleware<
            TBusinessService,
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>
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
        // Reusing an instance found in the collection means repeated calls, or a host that
        // registered its own ApplicationManager object first, share one manager instead of getting
        // a second. The ?? fallback creates a fresh one only when the lookup gives null.
        ApplicationManager appManager = getServiceFromCollection<ApplicationManager>(services) ?? new ApplicationManager();
        // Records the assembly that defines TBusinessService, which is the host's own code rather
        // than this library. On a reused manager this overwrites the earlier value, so the last
        // call decides. The null-forgiving operator only silences the nullable return annotation
        // of GetAssembly.
        appManager.AppAssembly = Assembly.GetAssembly(typeof(TBusinessService))!;
        // TryAddSingleton adds the object only when no ApplicationManager service exists yet. When
        // one was already registered, nothing is added and the existing registration stays; for an
        // instance registration that is the same object just updated above.
        services.TryAddSingleton(appManager);

        try
        {
            // Configuration is registered before every other stage, so services added afterwards
            // can take it from the container when they are resolved.
            services.AddConfiguration(configuration);
        }
        catch (Exception exception)
        {
            // Every catch block in this method follows this pattern: the original exception
            // travels as the inner exception, and the message only names the stage. The real cause
            // is therefore found in the inner exception, and registrations made by earlier stages
            // remain in the collection.
            throw new EngineStartupException("Error configuring configuration", exception);
        }

        try
        {
            // Options are configured only when the caller passes an action. Without one,
            // MelsanoSpaOptions keeps whatever the other registered configuration sources give
            // it.
            if (setupAction is not null)
                services.Configure<MelsanoSpaOptions>(setupAction);
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring setup action for MelsanoSpaOptions", exception);
        }

        try
        {
            // Data protection uses the same entity type arguments as the DbContext and reads the
            // raw configuration. It is registered ahead of the controllers and authentication
            // stages further down.
            services.AddEngineDataProtection<
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>(configuration);
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring engine data protection", exception);
        }

        try
        {
            // Turns on SQL command text capture for dependency telemetry, so SQL dependency items
            // carry the statement text and not only the server and database. The second lambda
            // parameter, the service options, is not used in either configurator.
            services.ConfigureTelemetryModule<DependencyTrackingTelemetryModule>((module, o) =>
            {
                module.EnableSqlCommandTextInstrumentation = true;
            });
            // The event counter module reports .NET runtime and ASP.NET Core counters as metrics;
            // this configurator replaces its list of requested counters.
            services.ConfigureTelemetryModule<EventCounterCollectionModule>((module, o) =>
            {
                // Clearing first drops whatever counters the module would collect by default, so
                // exactly the eleven requests added below are collected: eight from System.Runtime
                // and three from Microsoft.AspNetCore.Hosting. To add a counter, add a line here.
                // Without the Clear call, this list would be merged with the default one.
                module.Counters.Clear();

                // https://docs.microsoft.com/en-us/azure/azure-monitor/app/eventcounters#available-counters-for-automatic-collection
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "threadpool-queue-length"));
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "threadpool-thread-count"));
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "threadpool-completed-items-count"));
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "monitor-lock-contention-count"));
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "cpu-usage"));
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "working-set"));
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "alloc-rate"));
                module.Counters.Add(new EventCounterCollectionRequest("System.Runtime", "exception-count"));
                // The three hosting counters cover in-flight requests, throughput and failed
                // requests of the ASP.NET Core host.
                module.Counters.Add(new EventCounterCollectionRequest("Microsoft.AspNetCore.Hosting", "current-requests"));
                module.Counters.Add(new EventCounterCollectionRequest("Microsoft.AspNetCore.Hosting", "requests-per-second"));
                module.Counters.Add(new EventCounterCollectionRequest("Microsoft.AspNetCore.Hosting", "failed-requests"));
            });

            // Application Insights runs every registered ITelemetryInitializer on each telemetry
            // item before sending it, so this one applies to requests, dependencies and traces
            // alike.
            services.AddSingleton<ITelemetryInitializer, CustomIpTelemetryInitializer>();
            // Reads the Application Insights settings, such as the connection string, from the
            // configuration passed in.
            services.AddApplicationInsightsTelemetry(configuration);

            // A missing Telemetry section makes Get return null, so a default TelemetryConfig is
            // used and the filter flag keeps that class's default value. The processor is added
            // only when the flag is true. Unlike initializers, telemetry processors sit in the
            // send pipeline and can drop items before they leave.
            var telemetryConfig = configuration.GetSection("Telemetry").Get<TelemetryConfig>() ?? new TelemetryConfig();
            if (telemetryConfig.FilterBlobStorageDependencyNoise)
            {
                services.AddApplicationInsightsTelemetryProcessor<BlobStorageDependencyNoiseFilter>();
            }
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring Application Insights Telemetry", exception);
        }

        try
        {
            // MvcConfigurator does nothing at this point. The options system runs it when
            // MvcOptions are first built, with the same long list of entity and model type
            // arguments as the business service.
            services.AddSingleton<IConfigureOptions<MvcOptions>, MvcConfigurator<
                TBusinessService,
                TSubscription,
                TAgent,
                TUser,
                TApplication,
                TSubscriptionAccess,
                TApplicationKey,
                TSubscriptionData,
                TSubscriptionModel,
                TUserData,
                TUserModel,
                TAuthorizationData,
                TRootAuthorizationData,
                TSubscriptionAccessModel,
                TSubscriptionAccessDetailedModel,
                TEventTypes,
                TEntityTypes,
                TErrorCodes,
                TRoles,
                TRootRoles,
                TPermissions>>();

            // Controllers are added first, and the engine's generic controllers are then attached
            // to the same MVC builder. AddNewtonsoftJson swaps the default System.Text.Json
            // formatters for Newtonsoft.Json. The StringEnumConverter writes enum values as their
            // names; for example, a member Admin = 2 is sent as "Admin" rather than 2.
            services
                .AddControllers()
                .AddMelsanoGenericControllers<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>()
                .AddNewtonsoftJson(options => options.SerializerSettings.Converters.Add(new StringEnumConverter()))
                .ConfigureApiBehaviorOptions(options =>
                {
                    // The built-in factory is captured before the property is overwritten, and the
                    // new lambda calls it through this local. Reading
                    // options.InvalidModelStateResponseFactory inside the lambda instead would
                    // call the lambda itself and recurse without end.
                    var builtInInvalidModelStateResponseFactory = options.InvalidModelStateResponseFactory;
                    // For controllers with automatic API model validation, this factory runs when
                    // binding or validation fails, before the action body executes.
                    options.InvalidModelStateResponseFactory = (context) =>
                    {
                        // A logger is created for each invalid request from the request's
                        // services, with the action's display name as its category, so log filters
                        // can target a single action. The null-forgiving operator assumes the
                        // descriptor always has a display name.
                        var logger = context.HttpContext.RequestServices
                        .GetRequiredService<ILoggerFactory>()
                        .CreateLogger(context.ActionDescriptor.DisplayName!);

                        // SerializableError turns the model state into a map from each key to its
                        // error messages. For a missing required Email field the logged JSON looks
                        // like {"Email":["The Email field is required."]}. The path is logged as a
                        // structured property and the errors as one JSON string.
                        logger.LogError("Model state is invalid in call to '{Path}'. Errors:\n {Errors}", context.HttpContext.Request.Path, JsonConvert.SerializeObject(new SerializableError(context.ModelState)));

                        // The response is whatever the built-in factory produces, so clients see
                        // no change; the wrapper only adds the log entry.
                        return builtInInvalidModelStateResponseFactory(context);
                    };
                });
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring controllers", exception);
        }

        try
        {
            // IMemoryCache is what the MemoryCache rate-limit stores registered further down keep
            // their policies and counters in.
            services.AddMemoryCache();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring memory cache", exception);
        }

        try
        {
            // The SPA files are served from ClientApp/dist/browser, a path taken relative to the
            // content root. If the client build writes its output elsewhere, the SPA static file
            // provider has nothing to serve from here.
            services.AddSpaStaticFiles(config => config.RootPath = "ClientApp/dist/browser");

            // StaticFileConfigurator is applied through the options pattern when StaticFileOptions
            // are built, so the engine adjusts them without the host doing so.
            services.AddSingleton<IConfigureOptions<StaticFileOptions>, StaticFileConfigurator>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring static files", exception);
        }

        try
        {
            // Localization is registered from configuration, ahead of data storage and
            // authentication.
            services.AddSpaLocatization(configuration);
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring localization", exception);
        }

        try
        {
            // Data storage receives all three caller callbacks, for its own builder, the DbContext
            // options and the Hangfire SQL Server storage options. Each is passed on as it is,
            // null included.
            services.AddEngineDataStorage<
            TEntitiesRepository,
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>(configuration, dataStorageSetupAction, dbContextSetupAction, hangfireSqlServerStorageSetupAction);
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring data storage", exception);
        }

        try
        {
            // Authentication gets the caller's extra scheme setup and the scheme selector, which
            // maps each HttpContext to a scheme name or to null. TPostAuthenticationMiddleware
            // reaches the engine here as one of the type arguments.
            services.AddEngineAuthentication<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TParentIntegrationHelper, TPostAuthenticationMiddleware, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TUserModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>(configuration, authenticationSetupAction, authenticationSchemeSelector);
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring engine authentication", exception);
        }

        try
        {
            // Authorization takes no configuration. It is registered after authentication and
            // needs only the role authorization service, the subscription mapper and the entity
            // and role types.
            services.AddEngineAuthorization<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring engine authorization", exception);
        }

        try
        {
            // The core engine services, typed with the business service, mail formatter and model
            // converter, are registered after authentication and authorization.
            services.AddEngineServices<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TMailFormatter, TModelConverter, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring engine services", exception);
        }

        try
        {
            // Parent integration is typed with TParentIntegrationHelper together with the cache,
            // mapper and role authorization types used by the earlier stages.
            services
                .AddParentIntegration<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring parent integration", exception);
        }

        try
        {
            // Jobs are registered after data storage, which has already received the Hangfire SQL
            // Server storage callback.
            services.AddEngineJobs<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring engine jobs", exception);
        }

        try
        {
            // Blob storage is typed by TBlobStorageFolders, gets every provider the builder
            // offers, and binds its settings from the BlobStorage section.
            services
                .AddBlobStorage<TBlobStorageFolders>()
                .AddAllProviders()
                .Configure(configuration.GetSection("BlobStorage"));

            // SpaBlobStorageServicesConfigurator then adjusts BlobStorageServicesOptions through
            // the options pattern when they are built, not at this point.
            services.AddSingleton<IConfigureOptions<BlobStorageServicesOptions>, SpaBlobStorageServicesConfigurator>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring blob storage", exception);
        }

        try
        {
            // The email sender gets both the AWS SES and SendGrid providers and reads the Email
            // section.
            var builder = services
                .AddEmailSender()
                .AddAwsSes()
                .AddSendGrid()
                .Configure(configuration.GetSection("Email"));

            // The caller's callback receives the same builder only after the providers and the
            // section are in place, so whatever it adds comes later in the collection. When the
            // callback is null, nothing more is added.
            emailSenderSetupAction?.Invoke(builder);
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring email sender", exception);
        }

        try
        {
            // UploadConfig is bound from the Upload section; a missing section leaves the class's
            // defaults in place.
            services.Configure<UploadConfig>(configuration.GetSection("Upload"));
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring upload", exception);
        }

        try
        {
            // GrantIdConfigurator fills GrantIdOptions through the options pattern when they are
            // first resolved, not at registration time.
            services.AddSingleton<IConfigureOptions<Grant.Id.Client.GrantIdOptions>, GrantIdConfigurator>();
            services.AddGrantId();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring GrantId", exception);
        }

        try
        {
            // The manager collects the assemblies of four types: this library, the one holding
            // SystemInfo, the error-code enum and the business service. This way both engine and
            // host code take part.
            var swaggerConfigurationManager = new SwaggerConfigurationManager();
            swaggerConfigurationManager.AddAssemblies(new[]
            {
                typeof(MelsanoSpaServiceCollectionExtensions),
                typeof(SystemInfo),
                typeof(TErrorCodes),
                typeof(TBusinessService)
            });
            // Registered as a ready instance, so the same manager, with its assemblies already
            // added, is returned on each resolve.
            services.AddSingleton(swaggerConfigurationManager);
            // SwaggerConfigurator fills SwaggerGenOptions when the generator options are built;
            // AddSwaggerGen below registers the generator itself.
            services.AddSingleton<IConfigureOptions<Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions>, SwaggerConfigurator>();
            services.AddSwaggerGen();
            // Newtonsoft support makes schema generation follow the Newtonsoft serializer
            // settings, so enums appear as strings in the generated document, matching the
            // StringEnumConverter set on the controllers.
            services.AddSwaggerGenNewtonsoftSupport();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring swagger", exception);
        }


        try
        {
            // ASP.NET Core Identity's PasswordHasher produces and checks salted PBKDF2 hashes for
            // TUser; it is scoped, so each request scope gets its own instance.
            services.AddScoped<IPasswordHasher<TUser>, PasswordHasher<TUser>>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring password hasher", exception);
        }

        try
        {
            // Transient, so every resolution of IApplicationStarter builds a new starter with its
            // own dependencies.
            services.AddTransient<IApplicationStarter, ApplicationStarter<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring application starter", exception);
        }

        try
        {
            // A single AppExceptionHandler, typed by the error-code enum, is shared for the whole
            // application lifetime.
            services.AddSingleton<IAppExceptionHandler, AppExceptionHandler<TErrorCodes>>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring app exception handling", exception);
        }

        try
        {
            // TryAddSingleton leaves an existing IChildMapperProvider registration untouched, so a
            // host that registers its own provider before this call keeps it.
            // ChildRoleMapperProvider is only the fallback.
            services.TryAddSingleton<IChildMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles>, ChildRoleMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TErrorCodes, TRoles, TRootRoles>>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring child mapper provider", exception);
        }

        try
        {
            // TryAdd keeps a single marker registration even if this method runs more than once on
            // the same collection.
            services.TryAddSingleton<MelsanoSpaMarkerService, MelsanoSpaMarkerService>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring SPA marker", exception);
        }

        try
        {
            // Seven commands are added to the command-line tool. Several are typed with the same
            // entity and model types as the DbContext and business service, so they work on the
            // host's own model.
            services
                .AddCommandLineTool()
                .TryAddCommand<UpdateDBCommand<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>>()
                .TryAddCommand<InitBlobStorageCommand>()
                .TryAddCommand<HashRootPasswordCommand<TSubscription, TAgent, TUser, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>>()
                .TryAddCommand<TestEmailCommand>()
                .TryAddCommand<NormalizeDataProtectionKeysCommand<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>>()
                .TryAddCommand<GenerateEncryptionKeyCommand>()
                .TryAddCommand<PutBlobCommand>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring Command Line Tools", exception);
        }

        try
        {
            // AddCors only registers the CORS services. No policy is defined here, so the allowed
            // origins are decided wherever policies or the middleware are configured.
            services.AddCors();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring Cors", exception);
        }

        try
        {
            // The in-memory rate limiting is followed by explicit memory-cache stores and the
            // engine's own configuration. Because the last registration for a service type wins
            // when it is resolved singly, EngineRateLimitConfiguration takes the place of any
            // IRateLimitConfiguration added earlier. The stores stay in process memory, so
            // counters are per instance and start over on restart.
            services
                .AddInMemoryRateLimiting()
                .AddSingleton<IClientPolicyStore, MemoryCacheClientPolicyStore>()
                .AddSingleton<IIpPolicyStore, MemoryCacheIpPolicyStore>()
                .AddSingleton<IRateLimitCounterStore, MemoryCacheRateLimitCounterStore>()
                .AddSingleton<IRateLimitConfiguration, EngineRateLimitConfiguration>();

            // Client limits and IP limits are read from two separate sections; a missing section
            // leaves that options class at its defaults.
            services
                .Configure<ClientRateLimitOptions>(configuration.GetSection("ClientRateLimiting"))
                .Configure<IpRateLimitOptions>(configuration.GetSection("IpRateLimiting"));
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring rate limiting", exception);
        }

        try
        {
            // The selector decides which header policy set applies. The security headers builder
            // then adds a scoped configurator and passes the SecurityHeaders section through its
            // PostConfigure.
            services.AddSingleton<Melsano.Commons.SecurityHeaders.Services.IHeaderPolicySetSelector, EngineHeaderPolicySetSelector>();
            services
                .AddSecurityHeaders()
                .AddScopedConfigurator<EngineHeaderPolicySetConfigurator>()
                .PostConfigure(configuration.GetSection("SecurityHeaders"));
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring security headers", exception);
        }

        try
        {
            // The action passed here is empty. The logged fields and limits come from
            // HttpLoggingConfigurator, which the options system runs when HttpLoggingOptions are
            // built.
            services.AddHttpLogging(
                options =>
                {
                });

            // Adding the configurator as a separate IConfigureOptions lets it take services from
            // the container, which an inline lambda in AddHttpLogging could not.
            services.AddSingleton<IConfigureOptions<HttpLoggingOptions>, HttpLoggingConfigurator>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring Http Logging", exception);
        }

        try
        {
            // LoggingOptionsConfigurator is applied through the options pattern when
            // LoggingOptions are built, not at this point.
            services.AddSingleton<IConfigureOptions<LoggingOptions>, LoggingOptionsConfigurator>();
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring RequestHeader Logging", exception);
        }

        try
        {
            // OpenTelemetry is added by a static helper taking the collection and configuration;
            // as the last stage, it runs only after every other stage has registered without
            // error.
            OpenTelemetryStartup.AddOpenTelemetryServices(services, configuration);
        }
        catch (Exception exception)
        {
            throw new EngineStartupException("Error configuring OpenTelemetry Observability", exception);
        }

        // The builder receives this collection and the same ApplicationManager found or created at
        // the start, so later builder calls extend this registration.
        return new MelsanoSpaBuilder(services, appManager);
    }
}

/// <summary>
/// The form of AddMelsanoSpa that takes the service collection again as its first argument (as some sites call it).
/// </summary>
public static class MelsanoSpaServiceCollectionCompatExtensions
{
    /// <summary>
    /// Takes the service collection twice: the extension receiver is discarded, and the explicit
    /// second argument is used. The parameters configureDataStorage and configureEmailSender map to
    /// dataStorageSetupAction and emailSenderSetupAction of the other overload.
    /// </summary>
    public static IMelsanoSpaBuilder AddMelsanoSpa<
        TBusinessService,
        TEntitiesRepository,
        TAppDbContext,
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscriptionCache,
        TMailFormatter,
        TModelConverter,
        TParentIntegrationHelper,
        TPostAuthenticationMiddleware,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TSubscriptionData,
        TSubscriptionModel,
        TUserData,
        TUserModel,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TSubscriptionAccessDetailedModel,
        TEventTypes,
        TEntityTypes,
        TErrorCodes,
        TRoles,
        TRootRoles,
        TPermissions,
        TBlobStorageFolders>(
            this IServiceCollection _,
            IServiceCollection services,
            IConfiguration configuration,
            Action<MelsanoSpaOptions>? setupAction = null,
            Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
            Action<SqlServerStorageOptions>? hangfireSqlServerStorageSetupAction = null,
            Action<AuthenticationBuilder>? authenticationSetupAction = null,
            Func<HttpContext, string?>? authenticationSchemeSelector = null,
            Action<DataStorageBuilder<TAppDbContext>>? configureDataStorage = null,
            Action<IEmailSenderBuilder>? configureEmailSender = null)
        where TBusinessService : EngineBusinessService<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TMailFormatter,
            TModelConverter,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions,
            TBlobStorageFolders>
        where TEntitiesRepository : EngineEntitiesRepository<
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TAppDbContext : EngineDbContext<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TRoleAuthorizationService : EngineRoleAuthorizationService<
            TSubscriptionMapper,
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TSubscriptionMapper : EngineSubscriptionMapper<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TSubscriptionCache : EngineSubscriptionCache<
            TEntitiesRepository,
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TMailFormatter : EngineMailFormatter<
            TSubscription,
            TAgent,
            TSubscriptionAccess,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TModelConverter : EngineModelConverter<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TParentIntegrationHelper : EngineParentIntegrationHelper<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TPostAuthenticationMiddleware : EnginePostAuthenticationMiddleware<
            TBusinessService,
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>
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
        // This call binds to the overload in the first class, not back to this one, because the
        // argument after the receiver is an IConfiguration rather than an IServiceCollection; that
        // keeps it from recursing. All optional callbacks pass through unchanged, null included.
        return services.AddMelsanoSpa<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TMailFormatter, TModelConverter, TParentIntegrationHelper, TPostAuthenticationMiddleware, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>(configuration, setupAction, dbContextSetupAction, hangfireSqlServerStorageSetupAction,
            authenticationSetupAction, authenticationSchemeSelector, configureDataStorage, configureEmailSender);
    }
}
