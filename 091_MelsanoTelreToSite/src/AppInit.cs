/*
 * Runs the site's one-time startup work in a fixed order. It seeds a default subscription when
 * none exists, then creates missing security contexts and migrates data. It then initializes the
 * timestamp, FaceTec key, resource disposer, event notification and invoice task services. It also
 * sets several static hooks (Util.CombProvider, QueryableExtensions.QueryConfig and the two
 * Pki.PkiConfig settings), so any code reading them relies on this having run first. Recurring
 * jobs are scheduled only when configured, and a PKI warm-up is started without being awaited.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.DataMigrations;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.Invoicing;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using RT.Comb;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site
{
    public class AppInit : IApplicationInitializer
    {
        private readonly ILogger<AppInit> logger;
        private readonly SecurityContextService securityContextService;
        private readonly EntitiesRepository entitiesRepository;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<BioConfig> bioConfig;
        private readonly IOptionsSnapshot<QueryConfig> queryConfig;
        private readonly IOptions<MelsanoSpaOptions> spaOptions;
        private readonly IOptions<JobScheduleConfig> jobSchedules;
        private readonly IEventNotificationService eventNotificationService;
        private readonly IResourceLoader resourceLoader;
        private readonly DataMigrationService dataMigrationService;
        private readonly ICombProvider combProvider;
        private readonly ResourceDisposer resourceDisposer;
        private readonly IOptions<TimestampOptions> timestampOptions;
        private readonly TimestampManager timestampManager;
        private readonly IOptions<ProxyConfig> proxyConfig;
        private readonly FaceTecEncryptionKeyManager faceTecEncryptionKeyManager;
        private readonly SwaggerConfigurationManager swaggerConfigurationManager;
        private readonly InvoiceTasksService invoiceTasksService;

        public AppInit(
            ILogger<AppInit> logger,
            SecurityContextService securityContextService,
            EntitiesRepository entitiesRepository,
            IOptions<GeneralConfig> generalConfig,
            IOptions<BioConfig> bioConfig,
            IOptionsSnapshot<QueryConfig> queryConfig,
            IOptions<MelsanoSpaOptions> spaOptions,
            IOptions<JobScheduleConfig> jobSchedules,
            IEventNotificationService eventNotificationService,
            IResourceLoader resourceLoader,
            DataMigrationService dataMigrationService,
            ICombProvider combProvider,
            ResourceDisposer resourceDisposer,
            IOptions<TimestampOptions> timestampOptions,
            TimestampManager timestampManager,
            IOptions<ProxyConfig> proxyConfig,
            FaceTecEncryptionKeyManager faceTecEncryptionKeyManager,
            SwaggerConfigurationManager swaggerConfigurationManager,
            InvoiceTasksService invoiceTasksService
        )
        {
            this.logger = logger;
            this.securityContextService = securityContextService;
            this.entitiesRepository = entitiesRepository;
            this.generalConfig = generalConfig;
            this.bioConfig = bioConfig;
            this.queryConfig = queryConfig;
            this.spaOptions = spaOptions;
            this.jobSchedules = jobSchedules;
            this.eventNotificationService = eventNotificationService;
            this.resourceLoader = resourceLoader;
            this.dataMigrationService = dataMigrationService;
            this.combProvider = combProvider;
            this.resourceDisposer = resourceDisposer;
            this.timestampOptions = timestampOptions;
            this.timestampManager = timestampManager;
            this.proxyConfig = proxyConfig;
            this.faceTecEncryptionKeyManager = faceTecEncryptionKeyManager;
            this.swaggerConfigurationManager = swaggerConfigurationManager;
            this.invoiceTasksService = invoiceTasksService;
        }

        /// <summary>
        /// Blocks the calling thread until RunAsync completes; GetAwaiter().GetResult() rethrows
        /// the original exception rather than an AggregateException, so a startup failure surfaces
        /// here unchanged.
        /// </summary>
        public void Run()
        {
            // Migrations need async code, so we need to spawn a new thread to wait synchronously
            Task.Run(() => RunAsync()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Each step is awaited before the next starts, so later steps can rely on data written by
        /// earlier ones, such as the subscription seeded below.
        /// </summary>
        public async Task RunAsync()
        {
            logger.LogDebug("Starting app");

            // These static assignments come before any data access, so the seeding and every later
            // step run with them already in place.
            Util.CombProvider = combProvider;
            QueryableExtensions.QueryConfig = queryConfig;

            // Seeds only when the Subscriptions table is empty; with one or more subscriptions
            // present nothing is added, so restarting never creates a second default.
            if (!await entitiesRepository.Subscriptions.AnyAsync())
            {
                logger.LogInformation("Creating default subscription");
                entitiesRepository.AddEntity(new Subscription
                {
                    Id = Util.NewId(),
                    Name = Util.Coalesce(generalConfig.Value.SiteName, spaOptions.Value.ProductName)
                });
                // Saved before the security context step, so the new subscription is already in
                // the database when contexts are created for subscriptions lacking them.
                await entitiesRepository.SaveChangesAsync();
            }

            // Create security contexts for subscriptions that don't yet have it
            await securityContextService.CreateStandardSecurityContextsAsync();

            await dataMigrationService.MigrateDataAsync();

            await timestampManager.InitializeAsync(timestampOptions.Value, entitiesRepository);

            await faceTecEncryptionKeyManager.InitializeAsync();

            // Register disposable classes
            resourceDisposer.Initialize();

            eventNotificationService.Initialize();

            invoiceTasksService.Initialize();

            // When ProcessBackgroundJobs is false this instance schedules no recurring jobs, but
            // every other step above and below still runs.
            if (generalConfig.Value.ProcessBackgroundJobs)
            {
                JobsStartup.ScheduleRecurringJobs(jobSchedules.Value, timestampOptions.Value, bioConfig.Value);
            }

            // Set before the warm-up task starts, so the sample certificate validation uses this
            // time zone and proxy.
            Pki.PkiConfig.TimeZoneInfo = generalConfig.Value.GetDefaultTimeZoneInfo();
            Pki.PkiConfig.WebProxy = Util.GetWebProxy(proxyConfig.Value);

            // We don't really know if an Api is defined here, but `typeof` requires us to provide *something*
            swaggerConfigurationManager.AddAssembly(typeof(Api.CertificateSummary).Assembly);

            // Load sample certificate and validate against OCP-BR to load all infrastructure parts
            _ = Task.Run(warmUpPkiSdk);

            // Logged right after the warm-up is launched and not awaited, so "App started" can
            // appear before the warm-up finishes or fails.
            logger.LogInformation(EventIds.AppStarted, "App started");
        }

        /// <summary>
        /// Runs on the thread pool; every exception is caught and logged as a warning, so a failed
        /// warm-up never affects startup or leaves an unobserved task fault.
        /// </summary>
        private void warmUpPkiSdk()
        {
            try
            {
                var cert = Pki.PKCertificate.Decode(resourceLoader.GetFile("PkiBrazilSample.cer"));
                cert.Validate(Pki.TrustArbitrators.PkiBrazil);
                logger.LogDebug("PKI SDK warm-up completed");
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error on PKI SDK warm-up");
            }
        }
    }
}
