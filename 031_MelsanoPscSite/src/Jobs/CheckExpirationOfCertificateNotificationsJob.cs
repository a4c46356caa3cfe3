/*
 * Background job that loads the certificate notifications not yet processed, runs the plan step on
 * each one in turn, and then writes all tracked changes with a single SaveChangesAsync call. It
 * runs through the engine's BaseJob wrapper, which receives the Hangfire token and hands a plain
 * CancellationToken to the work delegate.
 */
using System.ComponentModel.DataAnnotations;
using Hangfire;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Jobs;

public partial class CheckExpirationOfCertificateNotificationsJob: BaseJob {
    private readonly AppDbContext               dbContext;
    private readonly CertificateNotificationService   certificateNotificationService;
    private readonly IOptions<CertificateNotificationsConfig> certificateNotificationsConfig;

    public CheckExpirationOfCertificateNotificationsJob(ILoggerFactory            loggerFactory,
                                IExecutionLocator         executionLocator,
                                AppDbContext              dbContext,
                                CertificateNotificationService   certificateNotificationService,
                                IOptions<CertificateNotificationsConfig> certificateNotificationsConfig
                            ): base(
        loggerFactory,
        executionLocator
    ) {
        this.dbContext              = dbContext;
        this.certificateNotificationService   = certificateNotificationService;
        this.certificateNotificationsConfig = certificateNotificationsConfig;
    }

    /// <summary>
    /// Hangfire takes a distributed lock with a one-second timeout, so a second run that cannot get
    /// the lock in time fails instead of running alongside this one.
    /// </summary>
    [DisableConcurrentExecution(1)]
    public Task RunAsync(IJobCancellationToken jct) =>
        base.RunAsync(null, jct, ct => runAsync(ct), false);

    private async Task runAsync(CancellationToken ct) {
        List<CertificateNotification> notifications = await getNotProcessedCertificateNotifications(ct);

        // Notifications are awaited one after another because they share one DbContext, which does
        // not support concurrent operations.
        foreach(CertificateNotification notification in notifications) {
            await notificationPlan(notification, ct);
        }
        // The single save comes after the loop, so if any plan step throws, this save is skipped
        // and the changes tracked during the run are not written here.
        await dbContext.SaveChangesAsync(ct);
    }
}
