/*
 * Runs once at startup to bring background jobs and caches into line with configuration. Run
 * blocks until runAsync finishes. runAsync works in a fixed order: it schedules recurring jobs (or
 * removes the certificate renewal alert), fills SafCache and AlertCache when their features are
 * enabled, always fills RootConfigurationCache, optionally schedules a daily report job, and
 * starts the NTP manager last. Every decision is read from the injected options when Run executes.
 */
using System;
using System.Threading.Tasks;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.NtpSync;
using Melsano.SerproClient.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Validators;
using Melsano.Spa.Engine.Configuration;
using TimeZoneConverter;

namespace Melsano.AmpliaRegNg.Site;

public class AppInit : IApplicationInitializer
{
    private readonly ILogger<AppInit> logger;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig;
    private readonly IOptions<JobScheduleConfig> jobSchedules;
    private readonly IOptions<HolderFileTypesConfig> holderFileTypeConfig;
    private readonly INtpManager ntpManager;
    private readonly IJobScheduler jobScheduler;
    private readonly IOptions<SafConfig> safConfig;
    private readonly SafCache safCache;
    private readonly IOptions<PkiBrazilDailyReportConfig> pkiBrazilDailyReportConfig;
    private readonly AlertCache alertCache;
    private readonly IOptions<AlertConfig> alertConfig;
    private readonly RootConfigurationCache rootConfigurationCache;

    public AppInit(
        ILogger<AppInit> logger,
        IOptions<GeneralConfig> generalConfig,
        IOptions<CertificateRenewalAlertConfig> certificateRenewalConfig,
        IOptions<JobScheduleConfig> jobSchedules,
        IOptions<HolderFileTypesConfig> holderFileTypeConfig,
        INtpManager ntpManager,
        IJobScheduler jobScheduler,
        IOptions<SafConfig> safConfig,
        SafCache safCache,
        IOptions<PkiBrazilDailyReportConfig> pkiBrazilDailyReportConfig,
        AlertCache alertCache,
        IOptions<AlertConfig> alertConfig,
        RootConfigurationCache rootConfigurationCache)
    {
        this.logger = logger;
        this.generalConfig = generalConfig;
        this.certificateRenewalConfig = certificateRenewalConfig;
        this.jobSchedules = jobSchedules;
        this.holderFileTypeConfig = holderFileTypeConfig;
        this.ntpManager = ntpManager;
        this.jobScheduler = jobScheduler;
        this.safConfig = safConfig;
        this.safCache = safCache;
        this.pkiBrazilDailyReportConfig = pkiBrazilDailyReportConfig;
        this.alertCache = alertCache;
        this.alertConfig = alertConfig;
        this.rootConfigurationCache = rootConfigurationCache;
    }

    /// <summary>
    /// Task.Run moves runAsync onto the thread pool, so its awaits do not need the caller's
    /// synchronization context. GetAwaiter().GetResult() waits and rethrows the first exception as
    /// is, not wrapped in an AggregateException, so a failure in any step surfaces from Run.
    /// </summary>
    public void Run() { Task.Run(() => runAsync()).GetAwaiter().GetResult(); }

    private async Task runAsync()
    {
        logger.LogInformation("Initializing application");

        // Only instances with ProcessBackgroundJobs set schedule the general recurring jobs. The
        // certificate renewal alert below checks only its own Enabled flag.
        if (generalConfig.Value.ProcessBackgroundJobs)
        {
            JobsStartup.ScheduleRecurringJobs(jobSchedules.Value);
        }

        if (certificateRenewalConfig.Value.Enabled)
        {
            // TZConvert resolves a configured zone id in either IANA or Windows form and throws
            // for an unknown one. An empty or null setting falls back to the general default zone.
            var timeZone = !string.IsNullOrEmpty(jobSchedules.Value.CertificateRenewalAlertTimeZone)
                ? TZConvert.GetTimeZoneInfo(jobSchedules.Value.CertificateRenewalAlertTimeZone)
                : generalConfig.Value.GetDefaultTimeZoneInfo();

            // The job id string must match the one removed in the else branch.
            // JobCancellationToken.Null is only a placeholder in the job expression; Hangfire
            // supplies the real token when the job runs.
            jobScheduler.AddOrUpdateRecurring<CertificateRenewalAlertJob>(
                "CertificateRenewalAlertJob",
                j => j.RunAsync(Hangfire.JobCancellationToken.Null), 
                jobSchedules.Value.CertificateRenewalAlert, timeZone);
        }
        else
        {
            // Hangfire keeps recurring jobs in its storage across restarts, so disabling the
            // feature must delete any schedule left by an earlier run. Nothing happens if there is
            // none.
            jobScheduler.RemoveRecurringIfExists("CertificateRenewalAlertJob");
        }

        if (safConfig.Value.Enabled)
        {
            // The cache is filled before the Saf recurring jobs are scheduled. The default token
            // means the load cannot be cancelled.
            await safCache.InitAsync(default);

            if (generalConfig.Value.ProcessBackgroundJobs)
            {
                JobsStartup.ScheduleSafRecurringJobs(jobSchedules.Value);
            }
        }

        if (alertConfig.Value.Enabled)
        {
            await alertCache.InitAsync(default);
        }

        await rootConfigurationCache.InitAsync(default);

        // The job is scheduled only when an authority id is configured, and the cast cannot fail
        // after the null check. When the id is null, nothing is scheduled or removed here.
        if (pkiBrazilDailyReportConfig.Value.AutoGenerationCertificationAuthorityId != null)
        {
            JobsStartup.SchedulePkiBrazilDailyReportJob((Guid)pkiBrazilDailyReportConfig.Value.AutoGenerationCertificationAuthorityId, jobSchedules.Value);
        }

        await ntpManager.InitializeAsync();

        var assinaturaPadrao = holderFileTypeConfig.Value;
    }
}
