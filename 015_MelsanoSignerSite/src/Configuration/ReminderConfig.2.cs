/*
 * Reminder settings with defaults: a period in days plus caps on notifications and per-round
 * reminders.
 */
namespace Melsano.Signer.Site.Configuration
{
    public class ReminderConfig
    {
        public int DefaultReminderPeriodInDays { get; set; } = 3;
        public int MaxNumberOfNotificationsForReminder { get; set; } = 10;
        public int MaxNumberOfRemindersPerScheduleJobRound { get; set; } = 100;
    }
}
