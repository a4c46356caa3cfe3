#nullable enable

using System;
using System.Linq;
using System.Threading.Tasks;
using Hangfire;
using Hangfire.Server;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;

// Namespace with everything about the engine
namespace Melsano.Spa.Engine
{
    /// <summary>
    /// Class responsible for starting the application
    /// </summary>
    /// <typeparam name="TEntitiesRepository">Reference to this application's entities repository object type (should be an implementation of <see cref="EngineEntitiesRepository{TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles}"/>)</typeparam>
    /// <typeparam name="TAppDbContext">Reference to this application's database context object type (should be an implementation of <see cref="EngineDbContext{TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles}"/>)</typeparam>
    /// <typeparam name="TRoleAuthorizationService">Reference to this application's role authorization service object type</typeparam>
    /// <typeparam name="TSubscriptionMapper">Reference to this application's subscription mapper object type</typeparam>
    /// <typeparam name="TSubscriptionCache">Reference to this application's subscription cache object type</typeparam>
    /// <typeparam name="TParentIntegrationHelper">Reference to this application's parent integration helper object type</typeparam>
    /// <typeparam name="TSubscription">Reference to this application's subscription object type</typeparam>
    /// <typeparam name="TAgent">Reference to this application's agent object type</typeparam>
    /// <typeparam name="TUser">Reference to this application's user object type</typeparam>
    /// <typeparam name="TApplication">Reference to this application's application object type</typeparam>
    /// <typeparam name="TSubscriptionAccess">Reference to this application's subscription access object type</typeparam>
    /// <typeparam name="TApplicationKey">Reference to this application's application key object type</typeparam>
    /// <typeparam name="TSubscriptionModel">Reference to this application's subscription model object type</typeparam>
    /// <typeparam name="TUserModel">Reference to this application's user model object type</typeparam>
    /// <typeparam name="TAuthorizationData">Reference to this application's authorization data object type</typeparam>
    /// <typeparam name="TRootAuthorizationData">Reference to this application's root authorization data object type</typeparam>
    /// <typeparam name="TSubscriptionAccessModel">Reference to this application's subscription acess model object type</typeparam>
    /// <typeparam name="TSubscriptionAccessDetailedModel">Reference to this application's detailed subscription acess model object type</typeparam>
    /// <typeparam name="TEventTypes">Reference to this application's event types object type (an enumerator of the event types)</typeparam>
    /// <typeparam name="TEntityTypes">Reference to this application's entity types object type (an enumerator of the entity types)</typeparam>
    /// <typeparam name="TErrorCodes">Reference to this application's error codes object type</typeparam>
    /// <typeparam name="TRoles">Reference to this application's role enum object type</typeparam>
    /// <typeparam name="TRootRoles">Reference to this application's root role enum object type</typeparam>
    /// <typeparam name="TPermissions">Reference to this application's permissions enum object type</typeparam>
    internal class ApplicationStarter<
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
        TPermissions> : IApplicationStarter
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        private readonly ISystemInfoProvider systemInfoProvider;
        private readonly DatabaseManager<TAppDbContext> databaseManager;
        private readonly IBlobStorageManager blobStorageManager;
        private readonly Melsano.Pki.ILogger pkiLogger;
        private readonly IOptions<MelsanoSpaOptions> spaOptions;
        private readonly IOptions<GeneralConfig> generalOptions;
        private readonly IOptions<EngineJobScheduleConfig> jobSchedules;
        private readonly IOptions<PkiSuiteConfig> pkiSdkOptions;
        private readonly IOptions<DataProtectionOptions> dataProtectionOptions;
        private readonly IHostApplicationLifetime applicationLifetime;
        private readonly JobStorage jobStorage;
        private readonly IServiceProvider services;
        private readonly TParentIntegrationHelper parentIntegrationHelper;
        private readonly TEntitiesRepository entitiesRepository;
        private readonly TSubscriptionCache subscriptionCache;
        private readonly IJobScheduler jobScheduler;
        private readonly ILogger<ApplicationStarter<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>> logger;
        private readonly IHealthMonitor healthMonitor;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="systemInfoProvider">Reference to the 'ISystemInfoProvider' service</param>
        /// <param name="databaseManager">Reference to the 'DatabaseManager' service</param>
        /// <param name="blobStorageManager">Reference to the 'IBlobStorageManager' service</param>
        /// <param name="pkiLogger">Reference to the 'Melsano.Pki.ILogger' service</param>
        /// <param name="spaOptions">Reference to the 'MelsanoSpaOptions' service</param>
        /// <param name="generalOptions">Reference to the 'GeneralConfig' service</param>
        /// <param name="jobSchedules">Reference to the 'EngineJobScheduleConfig' service</param>
        /// <param name="pkiSdkOptions">Reference to the 'PkiSuiteConfig' service</param>
        /// <param name="dataProtectionOptions">Reference to the 'DataProtectionOptions' service</param>
        /// <param name="applicationLifetime">Reference to the 'IHostApplicationLifetime' service</param>
        /// <param name="services">Reference to the 'IServiceProvider' service</param>
        /// <param name="jobStorage">Reference to the 'JobStorage' service</param>
        /// <param name="parentIntegrationHelper">Reference to the 'TParentIntegrationHelper' service</param>
        /// <param name="entitiesRepository">Reference to the 'TEntitiesRepository' service</param>
        /// <param name="subscriptionCache">Reference to the 'TSubscriptionCache' service (subscription cache)</param>
        /// <param name="jobScheduler">Reference to the 'IJobScheduler' service</param>
        /// <param name="logger">Reference to the 'ILogger' service</param>
        /// <param name="healthMonitor">Reference to the 'IHealthMonitor' service</param>
        public ApplicationStarter(
            ISystemInfoProvider systemInfoProvider,
            DatabaseManager<TAppDbContext> databaseManager,
            IBlobStorageManager blobStorageManager,
            Melsano.Pki.ILogger pkiLogger,
            IOptions<MelsanoSpaOptions> spaOptions,
            IOptions<GeneralConfig> generalOptions,
            IOptions<EngineJobScheduleConfig> jobSchedules,
            IOptions<PkiSuiteConfig> pkiSdkOptions,
            IOptions<DataProtectionOptions> dataProtectionOptions,
            IHostApplicationLifetime applicationLifetime,
            JobStorage jobStorage,
            IServiceProvider services,
            TParentIntegrationHelper parentIntegrationHelper,
            TEntitiesRepository entitiesRepository,
            TSubscriptionCache subscriptionCache,
            IJobScheduler jobScheduler,
            ILogger<ApplicationStarter<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>> logger,
            IHealthMonitor healthMonitor)
        {
            this.systemInfoProvider = systemInfoProvider;
            this.databaseManager = databaseManager;
            this.blobStorageManager = blobStorageManager;
            this.pkiLogger = pkiLogger;
            this.spaOptions = spaOptions;
            this.generalOptions = generalOptions;
            this.jobSchedules = jobSchedules;
            this.pkiSdkOptions = pkiSdkOptions;
            this.dataProtectionOptions = dataProtectionOptions;
            this.applicationLifetime = applicationLifetime;
            this.services = services;
            this.jobStorage = jobStorage;
            this.parentIntegrationHelper = parentIntegrationHelper;
            this.entitiesRepository = entitiesRepository;
            this.subscriptionCache = subscriptionCache;
            this.jobScheduler = jobScheduler;
            this.logger = logger;
            this.healthMonitor = healthMonitor;
        }

        /// <summary>
        /// Starts the application
        /// </summary>
        public async Task StartAsync()
        {
            // Order matters. The database is initialized before the subscription cache loads and
            // before the parent application lookup reads entitiesRepository. The PKI licence is
            // configured before the registered initializers run. Any exception from a step
            // propagates and leaves every later step undone, including job scheduling and the job
            // server.
            var systemInfo = systemInfoProvider.GetSystemInfo();

            // The guard skips reading the data protection options and boxing the arguments when
            // Information logging is off.
            if (logger.IsEnabled(LogLevel.Information))
            {
                logger.LogInformation(
                    "Application starting: {AppName} (version: {AppVersion}, spaVersion: {SpaVersion}, appDiscriminator: '{AppDiscriminator}')",
                    systemInfo.ProductName, systemInfo.ProductVersion, systemInfo.SpaVersion, dataProtectionOptions.Value.ApplicationDiscriminator);
            }

            databaseManager.Initialize(services);

            // When disabled, the storages are not initialized here. The cleanup check below still
            // consults blobStorageManager either way.
            if (generalOptions.Value.AutoInitializeBlobStorages)
            {
                await blobStorageManager.InitializeAllServicesAsync();
            }

            // Throws EngineStartupException when the licence setting is missing or not Base64,
            // which stops startup here. A licence the SDK rejects is only logged.
            configurePkiSdk();

            // Run initializers
            foreach (var initializer in services.GetServices<IApplicationInitializer>())
            {
                // Initializers run synchronously, one after another, in the order the container
                // returns them. One that throws stops the rest and the whole start.
                initializer.Run();
            }

            await healthMonitor.InitializeAsync();

            await subscriptionCache.InitializeAsync();

            // Every start either schedules or cancels the job. The cleanup schedule therefore
            // follows the current storage settings instead of depending on what an earlier start
            // set up.
            if (blobStorageManager.AnyServiceRequiresCleanup)
            {
                jobScheduler.ScheduleCleanupBlobStoragesJob(jobSchedules.Value);
            }
            else
            {
                jobScheduler.CancelCleanupBlobStoragesJob();
            }

            // Same pattern for the sync job. The parent application is only added when integration
            // is enabled, and only after the sync job has been scheduled.
            if (parentIntegrationHelper.IsIntegrationEnabled())
            {
                jobScheduler.ScheduleSubscriptionsSyncJob(jobSchedules.Value);
                await addParentApplicationAsync();
            }
            else
            {
                jobScheduler.CancelSubscriptionsSyncJob();
            }

            // Start background job scheduler
            if (generalOptions.Value.ProcessBackgroundJobs)
            {
                // Without ProcessBackgroundJobs this instance schedules jobs but executes none.
                // Registered BackgroundJobServerOptions take precedence, otherwise Hangfire
                // defaults apply. Registered IBackgroundProcess instances run alongside the
                // workers.
                var jobServerOptions = services.GetService<BackgroundJobServerOptions>() ?? new BackgroundJobServerOptions();
                var backgroundProcesses = services.GetServices<IBackgroundProcess>();
                // The server starts processing as soon as it is constructed. The lifetime
                // callbacks below hold the only references to it.
                var jobServer = new BackgroundJobServer(jobServerOptions, jobStorage, backgroundProcesses);

                // Register cancellation
                applicationLifetime.ApplicationStopping.Register(() =>
                {
                    // Stopping only signals the workers, so host shutdown is not blocked while
                    // running jobs wind down.
                    jobServer.SendStop();
                });
                applicationLifetime.ApplicationStopped.Register(() =>
                {
                    // Once the host has stopped, Dispose waits for the server to finish shutting
                    // down and releases it.
                    jobServer.Dispose();
                });
            }

            logger.LogInformation("Application started");
        }

        private async Task addParentApplicationAsync()
        {
            // With an empty ParentGrantIdAppId the lookup is skipped and the parent is treated as
            // missing. Soft-deleted matches are ignored, so a deleted parent is followed by a new
            // record rather than revived.
            var existsParentApplication = !string.IsNullOrEmpty(parentIntegrationHelper.ParentGrantIdAppId) &&
                await entitiesRepository.Applications.AnyAsync(a => a.GrantAppId == parentIntegrationHelper.ParentGrantIdAppId && !a.IsDeleted);

            if (!existsParentApplication)
            {
                // An empty ParentGrantIdAppId becomes null, so GrantAppId is never stored as an
                // empty string.
                var parentApplication = new TApplication
                {
                    Id = Guid.NewGuid(),
                    Name = "Parent",
                    GrantAppId = !string.IsNullOrEmpty(parentIntegrationHelper.ParentGrantIdAppId) ? parentIntegrationHelper.ParentGrantIdAppId : null
                };

                await entitiesRepository.AddEntityAsync(parentApplication);

                // Awaited here so the record is saved before the background job server is created.
                await entitiesRepository.Context.SaveChangesAsync();
            }
        }

        // Returning early leaves PkiConfig untouched, including PkiConfig.Logger and
        // PkiConfig.LappEnabled.
        private void configurePkiSdk()
        {
            // Check if we should bypass normal SDK settings
            if (spaOptions.Value.SkipPkiSdkConfiguration)
            {
                logger.LogInformation("Skipping PKI SDK configuration");
                return;
            }

            // Set the logging callbacks
            PkiConfig.Logger = pkiLogger;

            // Set the PKI config values
            if (string.IsNullOrEmpty(pkiSdkOptions.Value.SdkLicense))
            {
                throw new EngineStartupException("The PKI Suite SDK license must be set (setting 'PkiSuite:SdkLicense' or environment variable 'PkiSuite__SdkLicense')");
            }

            // By this point PkiConfig.Logger is already set, even if one of the checks ends the
            // start.
            byte[] licenseBlob;
            try
            {
                // The emptiness check above guarantees a non-null string here. FromBase64String
                // throws FormatException on bad input, which is rewrapped so startup reports it as
                // EngineStartupException.
                licenseBlob = Convert.FromBase64String(pkiSdkOptions.Value.SdkLicense);
            }
            catch (Exception ex)
            {
                throw new EngineStartupException($"The given PKI Suite SDK license is not a valid Base64 string: '{pkiSdkOptions.Value.SdkLicense}'", ex);
            }

            try
            {
                // A licence that decodes but fails to load is only logged, and startup goes on.
                PkiConfig.LoadLicense(licenseBlob);
            }
            catch (Exception ex)
            {
                logger.LogError(EventIds.SdkLicenseLoadFail, ex, "Error while loading SDK license");
            }

            // Applied whether or not the licence loaded.
            PkiConfig.LappEnabled = pkiSdkOptions.Value.LappEnabled;
        }
    }
}
