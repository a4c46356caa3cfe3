namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Reminder settings of an organization, stored as JSON in blob storage.
/// </summary>
public class ReminderSettingsJson
{
    public int PeriodInDays { get; set; }
}
