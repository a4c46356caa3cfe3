/*
 * Reminder setting holding one period as a whole number of days.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Organizations
{
    public class OrganizationReminderSettingsModel
    {
        public int PeriodInDays { get; set; }
    }
}
