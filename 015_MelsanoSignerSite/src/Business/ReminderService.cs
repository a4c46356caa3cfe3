/*
 * Keeps one reminder per flow action and manages its schedule: it creates reminders for pending
 * actions, deletes them, pushes their next notification date forward after a send or a failed
 * send, and restores their full count. Any method that needs a period reads the subscription's
 * reminder setting, which is stored as JSON, and falls back to the configured default when that
 * setting is missing or empty. Most methods only stage changes on the shared AppDbContext, and the
 * caller must save them. PostponeAsync saves its own changes. A period below one day counts as
 * disabled.
 */
using Melsano.Signer.Site.Business.Repositories;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public class ReminderService
    {
        private readonly Repositories.ReminderRepository _reminderRepository;
        private readonly Entities.AppDbContext _dbContext;
        private readonly Repositories.SettingRepository _settingRepository;
        private readonly Services.JsonService _jsonService;
        private readonly Services.ITimeService _timeService;
        private readonly ReminderConfig reminderConfig;

        public ReminderService(Repositories.ReminderRepository reminderRepository, Entities.AppDbContext dbContext, IOptions<ReminderConfig> reminderConfig, Repositories.SettingRepository settingRepository, Services.JsonService jsonService, Services.ITimeService timeService)
        {
            _reminderRepository = reminderRepository;
            _dbContext = dbContext;
            _settingRepository = settingRepository;
            _jsonService = jsonService;
            _timeService = timeService;
            this.reminderConfig = reminderConfig.Value;
        }

        public Task CreateForPendingActionsAsync(Document doc)
        {
            var pendingActionsIds = doc.FlowActions
                .Where(f => f.Status == Melsano.Signer.Api.ActionStatus.Pending)
                .Select(f => f.Id);
            return CreateAsync(pendingActionsIds, doc.Subscription);
        }

        public async Task CreateAsync(IEnumerable<Guid> flowActionIds, Subscription subscription)
        {
            // Nothing is created for a missing subscription or for one that has an OwnerId.
            if (subscription is null || subscription.OwnerId.HasValue)
            {
                return;
            }

            var notificationPeriodInDays = await getNotificationPeriodInDaysAsync(subscription.Id);

            // A disabled period (zero or negative) creates no reminders at all.
            if (notificationPeriodInDays < 1)
            {
                return;
            }

            // Reminders that already exist are looked up so a flow action never gets a second one.
            // A null result from the repository is treated as no matches.
            var existingIds = (await _reminderRepository.SelectByFlowActionIdsAsync(flowActionIds))
                ?? Enumerable.Empty<Reminder>();
            var existingIdSet = existingIds.Select(r => r.FlowActionId).ToHashSet();
            var newActionIds = flowActionIds.Where(id => !existingIdSet.Contains(id));
            var now = _timeService.GetDateNow();

            foreach (var id in newActionIds)
            {
                // Each new reminder starts with the full configured count. With a period of 3 and
                // now on day 10, it is first due on day 13.
                var reminder = new Reminder
                {
                    Id = Guid.NewGuid(),
                    FlowActionId = id,
                    RemainingNotifications = reminderConfig.MaxNumberOfNotificationsForReminder,
                    NextNotificationDate = now.AddDays(notificationPeriodInDays),
                    CreationDate = now,
                };
                // AddAsync only tracks the entity, so it is stored when the caller saves the
                // context.
                await _dbContext.Reminders.AddAsync(reminder);
            }
        }

        public Task RemoveDocumentReminders(Document document, CancellationToken ct = default)
        {
            // ConvertAll requires FlowActions to be a List. Every flow action's reminder is
            // removed, whatever its status.
            return RemoveRangeAsync(document.FlowActions.ConvertAll(fa => fa.Id), ct);
        }

        public async Task RemoveRangeAsync(IEnumerable<Guid> flowActionIds, CancellationToken ct = default)
        {
            // Null or empty input returns before the repository is queried.
            if (flowActionIds is not null && flowActionIds.Any())
            {
                var reminders = await _reminderRepository.SelectByFlowActionIdsAsync(flowActionIds, ct);
                _dbContext.Reminders.RemoveRange(reminders);
            }
        }

        public async Task UpdateReminderAsync(Reminder reminder, Guid subscriptionId, DateTimeOffset date)
        {
            var notificationPeriodInDays = await getNotificationPeriodInDaysAsync(subscriptionId);
            // The count drops before the HasConcluded check, so that check sees the count after
            // this send.
            reminder.RemainingNotifications--;

            // A reminder's own period overrides the subscription setting, although the setting is
            // still read above.
            var currentPeriod = reminder.NotificationPeriodInDays ?? notificationPeriodInDays;

            if (reminder.HasConcluded || currentPeriod < 1)
            {
                _dbContext.Reminders.Remove(reminder);
            }
            else
            {
                // The next date counts from the given date, not from now. A date of day 5 with a
                // period of 7 gives day 12.
                reminder.NextNotificationDate = date.AddDays(currentPeriod);
            }
        }

        /// <summary>
        /// Moves a reminder whose notification could not be created to its next period (its own or
        /// the organization's), without counting a send; a disabled period removes it.
        /// </summary>
        public async Task PostponeAsync(Guid reminderId, CancellationToken ct = default)
        {
            // The flow action's document is loaded because its SubscriptionId may be needed below.
            var reminder = await _reminderRepository.SelectByIdAsync(reminderId, ct, includeFlowActionDocument: true);

            if (reminder is null)
            {
                return;
            }

            // The ?? skips the setting lookup when the reminder has its own period.
            // RemainingNotifications is left unchanged.
            var currentPeriod = reminder.NotificationPeriodInDays ?? await getNotificationPeriodInDaysAsync(reminder.FlowAction.Document.SubscriptionId);

            if (currentPeriod < 1)
            {
                _dbContext.Reminders.Remove(reminder);
            }
            else
            {
                reminder.NextNotificationDate = _timeService.GetDateNow().AddDays(currentPeriod);
            }
            // Unlike its sibling methods, this one saves at once, including a removal.
            await _dbContext.SaveChangesAsync(ct);
        }

        public async Task ResetReminderAsync(Guid flowActionId, Guid subscriptionId)
        {
            var reminder = await _reminderRepository.SelectByFlowActionIdAsync(flowActionId);

            if (reminder is null)
            {
                return;
            }

            var notificationPeriodInDays = await getNotificationPeriodInDaysAsync(subscriptionId);

            // If the subscription period is disabled, the method returns before the reminder's own
            // period is considered, so the reminder is left untouched.
            if (notificationPeriodInDays < 1)
            {
                return;
            }

            var currentPeriod = reminder.NotificationPeriodInDays ?? notificationPeriodInDays;

            if (currentPeriod < 1)
            {
                return;
            }

            // The count returns to the configured maximum, and the schedule restarts from now.
            reminder.RemainingNotifications = reminderConfig.MaxNumberOfNotificationsForReminder;
            reminder.NextNotificationDate = _timeService.GetDateNow().AddDays(currentPeriod);
        }

        private async Task<int> getNotificationPeriodInDaysAsync(Guid subscriptionId)
        {
            // The setting is looked up by the reminder-settings key for this subscription, with a
            // null Guid? as the second argument.
            var setting = await _settingRepository.SelectByKeyAsync(Settings.ReminderSettingsJsonStorageId.Key, default(Guid?), subscriptionId);
            // An empty or missing value skips JSON parsing. A null parse result also falls back to
            // the configured default.
            var reminderSettings = string.IsNullOrEmpty(setting?.Value)
                ? null
                : await _jsonService.GetReminderSettingsAsync(setting.Value);
            return reminderSettings is not null
                ? reminderSettings.PeriodInDays
                : reminderConfig.DefaultReminderPeriodInDays;
        }
    }
}
