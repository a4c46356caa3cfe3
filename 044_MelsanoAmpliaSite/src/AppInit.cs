/*
 * Runs one-time startup work in a fixed sequence. It decides whether to configure native library
 * loading, applies a recorded data migration, initializes the key store cluster monitor and the
 * NTP manager, and seeds a first subscription when none exists. When background job processing is
 * enabled, it also schedules recurring jobs. The synchronous Run blocks on an async pipeline whose
 * steps are each awaited before the next begins. Except for job scheduling, an exception from any
 * step ends initialization and propagates out of Run.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.NtpSync;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;

namespace Melsano.Amplia.Site
{
	public class AppInit : IApplicationInitializer
	{
		private readonly ILogger<AppInit> logger;
		private readonly IOptions<GeneralConfig> generalConfig;
		private readonly IOptions<AmpliaConfig> ampliaConfig;
		private readonly IOptions<JobScheduleConfig> jobSchedules;
		private readonly EntitiesRepository entitiesRepository;
		private readonly BusinessService businessService;
		private readonly IKeyStoreConfigurationProvider keyStoreConfigurationProvider;
		private readonly IKeyStoreClusterMonitor keyStoreClusterMonitor;
		private readonly LibraryLoader libraryLoader;
		private readonly ICombProvider combProvider;
		private readonly INtpManager ntpManager;
		private readonly IJobScheduler jobScheduler;

		/// <summary>
		/// Identifier written to the data migrations history once data protection keys have been
		/// normalized; finding it in that table is what stops the normalization from running again.
		/// </summary>
		private const string DataMigrationDataProtectionKeys = "20200804155200_DataProtectionKeys";

		public AppInit(
			ILogger<AppInit> logger, IOptions<GeneralConfig> generalConfig, IOptions<AmpliaConfig> ampliaConfig, IOptions<JobScheduleConfig> jobSchedules,
			EntitiesRepository entitiesRepository, BusinessService businessService, IKeyStoreConfigurationProvider keyStoreConfigurationProvider,
			IKeyStoreClusterMonitor keyStoreClusterMonitor,LibraryLoader libraryLoader, ICombProvider combProvider,
			INtpManager ntpManager, IJobScheduler jobScheduler)
		{
			this.logger = logger;
			this.generalConfig = generalConfig;
			this.ampliaConfig = ampliaConfig;
			this.jobSchedules = jobSchedules;
			this.entitiesRepository = entitiesRepository;
			this.businessService = businessService;
			this.keyStoreConfigurationProvider = keyStoreConfigurationProvider;
			this.keyStoreClusterMonitor = keyStoreClusterMonitor;
			this.libraryLoader = libraryLoader;
			this.combProvider = combProvider;
			this.ntpManager = ntpManager;
			this.jobScheduler = jobScheduler;
		}

		public void Run()
		{
			// Task.Run moves the async work onto a thread-pool thread, so its awaits do not try to
			// resume on the caller's context while GetResult blocks that caller;
			// GetAwaiter().GetResult() rethrows the original exception rather than an
			// AggregateException.
			Task.Run(() => runAsync())
				.GetAwaiter().GetResult();
		}

		private async Task runAsync()
		{
			logger.LogInformation("Initializing application");

			configureLibraryLoading();

			// data migrations
			await migrateDataAsync();

			// initialize key store cluster monitor
			keyStoreClusterMonitor.Initialize();

			// initialize ntp manager
			await ntpManager.InitializeAsync();

			// if there is no master subscription, create one
			bool any = await entitiesRepository.Subscriptions
				.IgnoreQueryFilters()
				.AnyAsync();
			// IgnoreQueryFilters makes any subscription row count, including ones global query
			// filters would hide, so the default subscription is only created on a database with
			// no subscriptions at all.
			if (!any)
			{
				logger.LogInformation("Creating default subscription");
				// The id comes from the COMB provider and the name falls back when SiteName is
				// null or empty, e.g. SiteName "" gives "Melsano Amplia".
				entitiesRepository.AddEntity(new Subscription
				{
					Id = combProvider.Create(),
					Name = !string.IsNullOrEmpty(generalConfig.Value.SiteName) ? generalConfig.Value.SiteName : "Melsano Amplia",
				});
				await entitiesRepository.SaveChangesAsync();
			}

			// schedule background jobs if applicable
			if (generalConfig.Value.ProcessBackgroundJobs)
			{
				// The stopwatch is read in both branches, so elapsed time is logged whether
				// scheduling succeeded or failed.
				var stopwatch = System.Diagnostics.Stopwatch.StartNew();
				try
				{
					JobsStartup.ScheduleRecurringJobs(jobScheduler, jobSchedules.Value);
					logger.LogInformation("Scheduled recurring jobs in {ElapsedMilliseconds} ms", stopwatch.ElapsedMilliseconds);
				}
				catch (Exception ex)
				{
					// The exception is logged and not rethrown, so initialization completes even
					// if some recurring jobs were not scheduled.
					logger.LogError(EventIds.RecurringJobsScheduleFailed, ex, "Failed to schedule recurring jobs (check manually if the jobs are correctly scheduled) -- duration: {ElapsedMilliseconds} ms", stopwatch.ElapsedMilliseconds);
				}
			}
		}

		private async Task migrateDataAsync()
		{
			// The whole history table is loaded and matched in memory, comparing migration ids
			// case-insensitively.
			var migrations = await entitiesRepository.DataMigrationsHistory
				.ToListAsync();

			if (!migrations.Any(m => m.MigrationId.Equals(DataMigrationDataProtectionKeys, StringComparison.OrdinalIgnoreCase)))
			{
				logger.LogInformation("Normalizing data protection keys");
				// If normalization throws, the history row below is never saved, so the step is
				// attempted again on the next start.
				await businessService.NormalizeDataProtectionKeysAsync(false);
				// ProductVersion records the version of the assembly containing AppInit at the
				// time this migration ran.
				var newMigration = new DataMigration
				{
					MigrationId = DataMigrationDataProtectionKeys,
					ProductVersion = GetType().Assembly.GetName().Version!.ToString(),
				};
				await entitiesRepository.AddEntityAsync(newMigration);
				await entitiesRepository.SaveChangesAsync();
			}
		}

		private void configureLibraryLoading()
		{
			// An explicit FixLibraryLoading value, true or false, always wins; only when it is
			// null is the platform check used. Example: null on Linux with one P11 key store among
			// several gives true; null on Windows gives false without reading any key store
			// configuration, because && short-circuits.
			bool configure = ampliaConfig.Value.FixLibraryLoading
				?? (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
					// only configure on Linux if there is any P11 key store configured (this bypasses native library loading issues with SignServer native provider)
					&& keyStoreConfigurationProvider.GetKeyStoreNames().Any(ks => keyStoreConfigurationProvider.GetKeyStoreConfiguration(ks).Type == KeyStoreTypes.P11)
				);

			if (configure)
			{
				logger.LogInformation("Configuring library loading");
				libraryLoader.Configure();
			}
			else
			{
				logger.LogInformation("Skipping library loading configuration");
			}
		}
	}
}
