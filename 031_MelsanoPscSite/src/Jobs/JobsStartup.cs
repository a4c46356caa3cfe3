/*
 * Registers the three job classes as scoped services so they can be resolved through dependency
 * injection when they run. It also sets up the two recurring jobs, using the RecurringJobs enum
 * names as ids and schedules taken from JobScheduleConfig.
 */
using Melsano.Psc.Site.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Hangfire;
using System.Linq.Expressions;

namespace Melsano.Psc.Site.Jobs;

public static class JobsStartup {
    public static IServiceCollection AddJobs(this IServiceCollection services) {
        services.AddScoped<CheckExpirationOfCertificateNotificationsJob>();
        services.AddScoped<SendPushNotificationJob>();
        services.AddScoped<CheckKeyDeletionJob>();
        return services;
    }
    
    public static void ScheduleRecurringJobs(
        IJobScheduler     jobScheduler,
        JobScheduleConfig jobSchedules
    ) {
        jobScheduler.AddOrUpdateRecurring<CheckExpirationOfCertificateNotificationsJob>(
            RecurringJobs.CheckExpirationOfCertificateNotifications.ToString(),
            j => j.RunAsync(JobCancellationToken.Null),
            jobSchedules.CheckExpirationOfCertificateNotifications
        );
        jobScheduler.AddOrUpdateRecurring<CheckKeyDeletionJob>(
            RecurringJobs.CheckKeyDeletionJob.ToString(),
            j => j.RunAsync(JobCancellationToken.Null),
            jobSchedules.CheckKeyDeletionJob
        );
    }
}
