/*
 * Hangfire job that turns due reminders into flow-action notifications and then reschedules
 * itself. It reads the reminders from ReminderRepository.SelectUntilTomorrowAsync and asks
 * NotificationService to create a reminder notification for each one, passing the
 * TransactionService along. A failure on one reminder is logged without stopping the loop.
 * Afterwards the ScheduleReminders recurring entry is set to every five minutes if any reminder
 * was found, or to daily at 02:00 if none was.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
    public class ReminderJob : BaseJob, IReminderJob
    {
        private readonly ReminderRepository reminderRepository;
        private readonly NotificationService notificationService;
        private readonly TransactionService transactionService;
        private readonly ILogger<ReminderJob> logger;

        public ReminderJob(
            ILoggerFactory loggerFactory, 
            IExecutionLocator executionLocator,
            ReminderRepository reminderRepository,
            NotificationService notificationService,
            TransactionService transactionService,
            ILogger<ReminderJob> logger) 
            : base(loggerFactory, executionLocator)
        {
            this.reminderRepository = reminderRepository;
            this.notificationService = notificationService;
            this.transactionService = transactionService;
            this.logger = logger;
        }

        #region jobs
        public async Task RunAsync(IJobCancellationToken ct)
        {
            // The cancellation token is not passed on; the work runs under the fixed label
            // "ReminderJob".
            await base.RunAsync("ReminderJob", ct, a => runAsync()
            );
        }
        #endregion
        #region privates

        private async Task runAsync()
        {

            var reminders = await reminderRepository.SelectUntilTomorrowAsync();

            foreach(var reminder in reminders)
            {
                try
                {
                    // A failure on one reminder is caught so the others still get their
                    // notification; the log keeps its id, its flow action and its remaining
                    // notification count.
                    await notificationService.CreateFlowActionReminderAsync(transactionService, reminder);
                }
                catch(Exception e)
                {
                    logger.LogError(e, $"Error creating notification for reminder {reminder.Id} - flow action {reminder.FlowActionId} remaining {reminder.RemainingNotifications} notifications");
                }
            }

            // The new schedule depends only on whether the list was non-empty, not on how many
            // notifications succeeded.
            if (reminders.Any())
            {
                logger.LogInformation($"{reminders.Count} jobs were enqueued to reminders");
                RecurringJob.AddOrUpdate<IReminderJob>(RecurringJobs.ScheduleReminders.ToString(), j => j.RunAsync(JobCancellationToken.Null), "*/5 * * * *");
            }
            else
            {
                logger.LogInformation("No reminder was found, this job will run again after a long period");
                RecurringJob.AddOrUpdate<IReminderJob>(RecurringJobs.ScheduleReminders.ToString(), j => j.RunAsync(JobCancellationToken.Null), Cron.Daily(2));
            }
        }
        #endregion
    }

}
