/*
 * Moves notification content out of the Notifications table in bounded batches and reschedules
 * itself in Hangfire according to whether work was found. RunAsync hands runAsync to the base
 * runner. runAsync loads up to the configured number of notifications with non-empty Content and
 * passes each to NotificationRepository.SaveContentAsync. It then clears Content on the tracked
 * entity, saves once, and updates its own recurring schedule.
 */
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class NotificationCleanupJob : BaseJob, INotificationCleanupJob
{
    private readonly ILogger<NotificationCleanupJob> logger;
    private readonly AppDbContext dbContext;
    private readonly NotificationRepository notificationRepository;
    private readonly IOptions<BusinessHoursConfig> businessHoursConfig;
    private readonly IOptions<AppGeneralConfig> generalConfig;
    
    public NotificationCleanupJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, ILogger<NotificationCleanupJob> logger, AppDbContext dbContext, NotificationRepository notificationRepository, IOptions<BusinessHoursConfig> businessHoursConfig, IOptions<AppGeneralConfig> generalConfig) : base(loggerFactory, executionLocator)
    {
        this.logger = logger;
        this.dbContext = dbContext;
        this.notificationRepository = notificationRepository;
        this.businessHoursConfig = businessHoursConfig;
        this.generalConfig = generalConfig;
    }

    public async Task RunAsync(IJobCancellationToken ct)
    {
        await RunAsync("NotificationCleanupJob", ct, (_) => runAsync(), true);
    }
    
    private async Task runAsync()
    {
        var hasNotifications = false;

        // A count of zero or less skips cleanup entirely, but the run still reaches the
        // rescheduling below.
        var num = generalConfig.Value.NumberOfNotificationsToCleanupByJobRun;
        if (num > 0)
        {
            try
            {
                // SET ROWCOUNT caps the SELECT at num rows, with num sent as a parameter by the
                // interpolation; the rows are tracked, so SaveChangesAsync persists the cleared
                // Content.
                var notificationsToClean = await dbContext.Notifications.FromSqlInterpolated($"SET ROWCOUNT {num}; SELECT * FROM Notifications WHERE Content != ''")
                    .ToListAsync();

                foreach (var notification in notificationsToClean)
                {
                    try
                    {
                        await notificationRepository.SaveContentAsync(notification.Id, notification.Content);
                        
                        // mark as clean in the DbContext
                        notification.Content = string.Empty;
                    }
                    catch (Exception e)
                    {
                        // A failed save leaves Content unchanged, so that notification is selected
                        // again in a later run.
                        logger.LogError(e, "Error saving content for notification {NotificationId}", notification.Id);
                    }
                }
                
                hasNotifications = notificationsToClean.Any();

                await dbContext.SaveChangesAsync();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error retrieving or persisting cleanedup notifications");
            }
        }
        
        // schedule to Hangfire
        var hangfireCronConfig = (hasNotifications && !businessHoursConfig.Value.IsNowBusinessHour())
            ? "*/2 * * * *" // every 2 mins
            : "10 2 * * *"; // At 02:10

        // Registering under the same recurring id replaces the previous cron. For example, a run
        // outside business hours that found rows reruns every 2 minutes until a run finds none or
        // falls in business hours, then drops back to daily at 02:10. A failed query leaves
        // hasNotifications false and also selects the daily schedule.
        RecurringJob.AddOrUpdate<INotificationCleanupJob>(
            RecurringJobs.NotificationCleanup.ToString(),
            j => j.RunAsync(JobCancellationToken.Null),
            hangfireCronConfig);
    }
}
