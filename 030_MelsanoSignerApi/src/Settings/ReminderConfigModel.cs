namespace Melsano.Signer.Api.Settings;

/// <summary>
/// A period in whole days; zero when unset, with no range check here.
/// </summary>
public class ReminderConfigModel
{
    /// <summary>
    /// Default amount of days for the reminder period.
    /// </summary>
    public int DefaultReminderPeriodInDays { get; set; }
}
