/*
 * Holds five-field cron schedules for each recurring cleanup, migration and expiry job, with a
 * default used wherever the section omits one.
 */
namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// The "JobSchedules" section: cron expressions of the recurring jobs.
/// </summary>
public class JobScheduleConfig
{
	public string CleanupEventNotifications { get; set; } = "0 * * * *";
	public string CleanupUsedNonces { get; set; } = "*/30 * * * *";
	public string CleanupRemoteSignatureStates { get; set; } = "0 * * * *";
	public string CleanupBioSessionsJob { get; set; } = "0 * * * *";
	public string ContinuousMigrationJobs { get; set; } = "*/5 * * * *";
	public string CleanupTimestampRequests { get; set; } = "0 3 * * *";
	public string ExpireOverdueBioManualValidations { get; set; } = "* * * * *";
}
