/*
 * Startup initialization step, registered in Startup through AddInitializer. It checks the
 * OpenIddict setup, then seeds the mobile diagnostic code when needed, then schedules recurring
 * jobs if general config turns background job processing on. Only the job scheduling is guarded:
 * its failure is logged with the time spent and startup goes on, while an exception from either
 * earlier step leaves Run at once.
 */
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Jobs;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.OpendIddict;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics;

namespace Melsano.Psc.Site
{
    public class AppInit : IApplicationInitializer
    {
        private readonly ILogger<AppInit> logger;
        private readonly OpenIddictConfigurator openIddictConfigurator;
        private readonly SecretService secretService;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IOptions<JobScheduleConfig> jobSchedules;
        private readonly IJobScheduler jobScheduler;

        public AppInit(
                       ILogger<AppInit> logger,
                       OpenIddictConfigurator openIddictConfigurator,
                       SecretService secretService,
                       IOptions<GeneralConfig> generalConfig,
                       IOptions<JobScheduleConfig> jobSchedules,
                       IJobScheduler jobScheduler
                       )
        {
            this.logger = logger;
            this.openIddictConfigurator = openIddictConfigurator;
            this.secretService = secretService;
            this.generalConfig = generalConfig;
            this.jobSchedules = jobSchedules;
            this.jobScheduler = jobScheduler;
        }

        public void Run()
        {
            logger.LogInformation("Initializing application");

            // Not inside the try/catch: an exception here ends Run before seeding and job
            // scheduling.
            this.openIddictConfigurator.EnsureConfiguredSuccessfully();

            // Also unguarded, so a failure here means the recurring jobs are never scheduled.
            secretService.InitializeMobileDiagnosticCodeSeedIfNecessary();

            // Instances with ProcessBackgroundJobs off skip scheduling entirely and do no timing.
            if (generalConfig.Value.ProcessBackgroundJobs)
            {
                var timer = Stopwatch.StartNew();
                try
                {
                    JobsStartup.ScheduleRecurringJobs(jobScheduler, jobSchedules.Value);
                    logger.LogInformation("Scheduled recurring jobs in {ElapsedMilliseconds} ms", timer.ElapsedMilliseconds);
                }
                catch (Exception e)
                {
                    // Logged under its own event id and swallowed, so a scheduling failure never
                    // stops startup. The duration shows how long the attempt took before it
                    // failed.
                    logger.LogError(EventIds.RecurringJobsScheduleFailed, e, "Failed to schedule recurring jobs (check manually if the jobs are correctly scheduled) -- duration: {ElapsedMilliseconds} ms", timer.ElapsedMilliseconds);
                }
            }
        }
    }
}
