/*
 * Wires the background jobs into the application. AddAppJobs registers job classes as scoped
 * services for dependency injection, and ScheduleRecurringJobs creates or updates Hangfire
 * recurring jobs under fixed ids, using cron expressions from JobScheduleConfig. Optional jobs are
 * either scheduled or removed under the same id depending on configuration, so turning a feature
 * off also drops its stored schedule. ScheduleRecurringJobs uses Hangfire's static API, so
 * Hangfire storage must be configured before it is called.
 */
using Hangfire;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Services.Bio.ManualValidation;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.TelreTo.Site.Jobs;

public static class JobsStartup
{
	public static IServiceCollection AddAppJobs(this IServiceCollection services)
	{
		services.AddScoped<CleanupEventNotificationsJob>();
		services.AddScoped<CleanupUsedNoncesJob>();
		services.AddScoped<CompleteSignatureJob>();
		services.AddScoped<SendWebhookNotificationJob>();
		services.AddScoped<ProcessVideoIdentificationJob>();
		services.AddScoped<CleanupBioSessionsJob>();
		services.AddScoped<BioEnrollmentBatchJob>();
		services.AddScoped<BioEnrollmentBatchCsvJob>();

		return services;
	}

	public static void ScheduleRecurringJobs(
			JobScheduleConfig jobSchedules,
			TimestampOptions timestampOptions,
			BioConfig bioConfig)
	{
		// temp entries for removal
		RecurringJob.RemoveIfExists("CleanupUsedNoncesJob.RunAsync");
		// Recurring entries persist in Hangfire storage, so ids that no longer match the ones
		// below, such as the RunAsync-suffixed names, would otherwise keep firing.
		RecurringJob.RemoveIfExists("CleanupEventNotificationsJob.RunAsync");
		RecurringJob.RemoveIfExists("MigrateFaceTecMongoSessionsJob");

		// normal entries
		RecurringJob.AddOrUpdate<CleanupEventNotificationsJob>(
			"CleanupEventNotifications",
			j => j.RunAsync(JobCancellationToken.Null),
			jobSchedules.CleanupEventNotifications
		);

		RecurringJob.AddOrUpdate<CleanupUsedNoncesJob>(
			"CleanupUsedNonces",
			j => j.RunAsync(JobCancellationToken.Null),
			jobSchedules.CleanupUsedNonces
		);

		RecurringJob.AddOrUpdate<CleanupRemoteSignatureStatesJob>(
			"CleanupRemoteSignatureStates",
			j => j.RunAsync(JobCancellationToken.Null),
			jobSchedules.CleanupRemoteSignatureStates
		);

		RecurringJob.AddOrUpdate<CleanupBioSessionsJob>(
			"CleanupBioSessionsJob",
			j => j.RunAsync(JobCancellationToken.Null),
			jobSchedules.CleanupBioSessionsJob
		);

		// The image quality check is turned on by a non-empty subscription list and reuses the
		// ContinuousMigrationJobs cron expression.
		if(!string.IsNullOrEmpty(bioConfig.BioSubjectImageQualityCheckJobSubscriptions))
		{
			RecurringJob.AddOrUpdate<BioSubjectImageQualityCheckJob>(
				"BioSubjectImageQualityCheckJob",
				j => j.RunAsync(JobCancellationToken.Null),
				jobSchedules.ContinuousMigrationJobs
			);
		}
		else
		{
			RecurringJob.RemoveIfExists("BioSubjectImageQualityCheckJob");
		}

		// The manual validation queue's global sweeper runs only where the queue is enabled.
		if(bioConfig.ManualValidation.Enabled)
		{
			// The job is registered against the interface, so Hangfire resolves
			// IBioManualValidationService from the container at each run and calls
			// ExpireOverdueAsync.
			RecurringJob.AddOrUpdate<IBioManualValidationService>(
				"ExpireOverdueBioManualValidations",
				s => s.ExpireOverdueAsync(),
				jobSchedules.ExpireOverdueBioManualValidations
			);
		}
		else
		{
			RecurringJob.RemoveIfExists("ExpireOverdueBioManualValidations");
		}

		if(timestampOptions.HistoryCleanupEnabled)
		{
			RecurringJob.AddOrUpdate<CleanupTimestampRequestsJob>(
				"CleanupTimestampRequests",
				j => j.RunAsync(JobCancellationToken.Null),
				jobSchedules.CleanupTimestampRequests
			);
		}
		else
		{
			RecurringJob.RemoveIfExists("CleanupTimestampRequests");
		}
	}
}
