/*
 * Reminder settings holding a single period measured in days.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationReminderSettingsModel
	{
		public int PeriodInDays { get; set; }
	}
}
