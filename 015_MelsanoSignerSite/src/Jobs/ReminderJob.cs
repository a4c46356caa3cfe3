/*
 * Processes reminders due up to tomorrow by creating a flow action reminder notification for each,
 * handles the failures, and then sets how often it runs next. Each reminder is reloaded by id
 * inside its own DI scope, so repositories and services are not shared between reminders. An
 * ApiException that NotificationService classifies as a charge refusal stops the reminder. Any
 * other ApiException postpones it through ReminderService, and any other exception is only logged.
 * The ScheduleReminders recurring job is then set to run every five minutes if reminders were
 * found, or daily at 02:00 if none were.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class ReminderJob : BaseJob, IReminderJob
{
    private readonly ReminderRepository reminderRepository;
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly ILogger<ReminderJob> logger;
    private readonly IJobScheduler jobScheduler;

    public ReminderJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ReminderRepository reminderRepository,
        IServiceScopeFactory serviceScopeFactory,
        ILogger<ReminderJob> logger,
        IJobScheduler jobScheduler) : base(loggerFactory, executionLocator)
    {
        this.reminderRepository = reminderRepository;
        this.serviceScopeFactory = serviceScopeFactory;
        this.logger = logger;
        this.jobScheduler = jobScheduler;
    }

    public async Task RunAsync(IJobCancellationToken ct)
    {
        await base.RunAsync("ReminderJob", ct, runAsync);
    }

    private async Task runAsync(CancellationToken ct)
    {
        // This outer list supplies only ids and the fields used for logging; the actual work
        // reloads each reminder in a fresh scope.
        var reminders = await reminderRepository.SelectUntilTomorrowAsync(ct);

        foreach (var reminder in reminders)
        {
            // Cancellation is checked before each reminder. Throwing here ends the run before the
            // recurring schedule is updated.
            ct.ThrowIfCancellationRequested();
            try
            {
                await createFlowActionReminderAsync(reminder.Id, ct);
            }
            catch (ApiException apiEx) when (NotificationService.IsReminderChargeRefusal(apiEx.ErrorCode))
            {
                // The refusal catch must stay above the general ApiException catch; otherwise
                // refused charges would be postponed instead of stopped.
                logReminderError(apiEx, reminder);

                await stopRefusedReminderAsync(reminder.Id, apiEx.ErrorCode, ct);
            }
            catch (ApiException apiEx)
            {
                logReminderError(apiEx, reminder);

                // Postponing runs for every ApiException that is not a refusal.
                await postponeReminderAsync(reminder.Id, ct);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // The filter lets exceptions raised after cancellation escape and end the run,
                // while other errors are logged and the loop carries on.
                logReminderError(ex, reminder);
            }
        }

        // The count includes reminders whose handling failed, so failures still keep the
        // five-minute schedule.
        if (reminders.Any())
        {
            logger.LogInformation($"{reminders.Count} jobs were enqueued to reminders");
            jobScheduler.AddOrUpdateRecurring<IReminderJob>(RecurringJobs.ScheduleReminders.ToString(), j => j.RunAsync(JobCancellationToken.Null), "*/5 * * * *");
        }
        else
        {
            logger.LogInformation("No reminder was found, this job will run again after a long period");
            jobScheduler.AddOrUpdateRecurring<IReminderJob>(RecurringJobs.ScheduleReminders.ToString(), j => j.RunAsync(JobCancellationToken.Null), "0 2 * * *");
        }
    }

    private async Task createFlowActionReminderAsync(Guid reminderId, CancellationToken ct)
    {
        // A new async scope is created for each reminder and disposed when the method returns,
        // along with its scoped services.
        await using var scope = serviceScopeFactory.CreateAsyncScope();
        var localReminderRepository = scope.ServiceProvider.GetRequiredService<ReminderRepository>();
        // If the reminder no longer exists when it is reloaded, it is skipped without error.
        var reminder = await localReminderRepository.SelectByIdAsync(reminderId, ct);

        if (reminder != null)
        {
            var transactionService = scope.ServiceProvider.GetRequiredService<TransactionService>();
            var notificationService = scope.ServiceProvider.GetRequiredService<NotificationService>();

            await notificationService.CreateFlowActionReminderAsync(transactionService, reminder, ct);
        }
    }

    /// <summary>
    /// Logs values taken from the outer list, which may differ from the copy reloaded in the scope.
    /// </summary>
    private void logReminderError(Exception e, Reminder reminder)
    {
        logger.LogError(e, "Error creating notification for reminder {ReminderId} - flow action {FlowActionId} remaining {RemainingNotifications} notifications",
            reminder.Id, reminder.FlowActionId, reminder.RemainingNotifications);
    }

    /// <summary>
    /// Loads the reminder with its flow action document and records the refusal. Errors other than
    /// cancellation are logged and swallowed so the loop can go on.
    /// </summary>
    private async Task stopRefusedReminderAsync(Guid reminderId, ErrorCodes refusal, CancellationToken ct)
    {
        try
        {
            await using var scope = serviceScopeFactory.CreateAsyncScope();
            var localReminderRepository = scope.ServiceProvider.GetRequiredService<ReminderRepository>();
            var reminder = await localReminderRepository.SelectByIdAsync(reminderId, ct, includeFlowActionDocument: true);

            if (reminder != null)
            {
                var notificationService = scope.ServiceProvider.GetRequiredService<NotificationService>();
                await notificationService.CreateRefusedFlowActionReminderAsync(reminder, refusal, ct);
            }
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            logger.LogError(ex, "Error stopping reminder {ReminderId} after its billing charge was refused", reminderId);
        }
    }

    /// <summary>
    /// Postpones in a separate scope. Errors other than cancellation are logged and swallowed, as
    /// in stopRefusedReminderAsync.
    /// </summary>
    private async Task postponeReminderAsync(Guid reminderId, CancellationToken ct)
    {
        try
        {
            await using var scope = serviceScopeFactory.CreateAsyncScope();
            var reminderService = scope.ServiceProvider.GetRequiredService<ReminderService>();

            await reminderService.PostponeAsync(reminderId, ct);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            logger.LogError(ex, "Error postponing reminder {ReminderId} after its notification could not be created", reminderId);
        }
    }
}
