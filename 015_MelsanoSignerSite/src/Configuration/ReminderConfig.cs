/*
 * Sets the default reminder period and caps on notifications per reminder and reminders per job
 * round.
 */
namespace Melsano.Signer.Site.Configuration;

public class ReminderConfig
{
    public int DefaultReminderPeriodInDays { get; set; } = 3;
    public int MaxNumberOfNotificationsForReminder { get; set; } = 10;
    public int MaxNumberOfRemindersPerScheduleJobRound { get; set; } = 100;
}
