using Hangfire;
using Melsano.AmpliaRegNg.Site.Configuration;
namespace Melsano.AmpliaRegNg.Site.Jobs;

/// <summary>
/// Configuração e agendamento de jobs
/// </summary>
public static class JobsStartup
{
    /// <summary>
    /// Adiciona serviços relacionados a jobs no container de DI
    /// </summary>
    /// <param name="services">Container de serviços</param>
    /// <returns>Container de serviços com os serviços adicionados</returns>
    public static IServiceCollection AddJobs(this IServiceCollection services)
    {
        // Hangfire resolves each scheduled type from this container, so every type given to
        // RecurringJob must be registered here under that same interface or class. Scoped lifetime
        // gives each job run its own instances.
        services.AddScoped<INotifyJob, NotifyJob>();
        services.AddScoped<INorletraPSBioCancelTcnJob, NorletraPSBioCancelTcnJob>();
        services.AddScoped<CertificateRenewalAlertJob>();
        services.AddScoped<SendWebhookNotificationJob>();
        services.AddScoped<ISafSyncJob, SafSyncJob>();
        services.AddScoped<ISafOccurrencesSyncJob, SafOccurrencesSyncJob>();
        services.AddScoped<ISafOccurrencesProcessJob, SafOccurrencesProcessJob>();
        services.AddScoped<CleanupUsedNoncesJob>();
        services.AddScoped<IDataMigrationJob, DataMigrationJob>();
        services.AddScoped<IPkiBrazilDailyReportProcessJob, PkiBrazilDailyReportProcessJob>();
        services.AddScoped<IPkiBrazilDailyReportSyncJob, PkiBrazilDailyReportSyncJob>();
        services.AddScoped<DocumentValidationJob>();
        services.AddScoped<NorletraPSBioCpfExistsDataJob>();
        services.AddScoped<IExpireStalledNorletraPSBioTcnJob, ExpireStalledNorletraPSBioTcnJob>();
        services.AddScoped<IPepImportJob, PepImportJob>();
        return services;
    }

    /// <summary>
    /// Agenda a execução dos jobs recorrentes
    /// </summary>
    /// <param name="jobSchedules">Configuração de agendamento de jobs</param>
    public static void ScheduleRecurringJobs(JobScheduleConfig jobSchedules)
    {
        // JobCancellationToken.Null is only a placeholder. Hangfire passes its own token when the
        // job runs.
        RecurringJob.AddOrUpdate<CleanupUsedNoncesJob>("CleanupUsedNoncesJob.RunAsync", j => j.RunAsync(JobCancellationToken.Null), jobSchedules.CleanupUsedNonces);
        RecurringJob.AddOrUpdate<IExpireStalledNorletraPSBioTcnJob>("ExpireStalledNorletraPSBioTcnJob", j => j.RunAsync(JobCancellationToken.Null), jobSchedules.ExpireStalledNorletraPSBioTcn);
    }

    /// <summary>
    /// Agenda a execução dos jobs relacionados ao SAF
    /// </summary>
    /// <param name="jobSchedules">Configuração de agendamento de jobs</param>
    public static void ScheduleSafRecurringJobs(JobScheduleConfig jobSchedules)
    {
        RecurringJob.AddOrUpdate<ISafSyncJob>("ISafSyncJob.RunAsync", j => j.RunAsync(JobCancellationToken.Null), jobSchedules.SafSync);
        RecurringJob.AddOrUpdate<ISafOccurrencesSyncJob>("ISafOccurrencesSyncJob.RunAsync", j => j.RunAsync(JobCancellationToken.Null), jobSchedules.SafOccurrencesSync);
        RecurringJob.AddOrUpdate<ISafOccurrencesProcessJob>("ISafOccurrencesProcessJob.RunAsync", j => j.RunAsync(JobCancellationToken.Null), jobSchedules.SafOccurrencesProcess);
    }

    /// <summary>
    /// Agenda a execução dos jobs relacionados ao relatório diário da Autoridade Certificadora PKI Brazil
    /// </summary>
    /// <param name="certificationAuthorityId">GUID da Autoridade Certificadora</param>
    /// <param name="jobSchedules">Configuração de agendamento de jobs</param>
    public static void SchedulePkiBrazilDailyReportJob(Guid certificationAuthorityId, JobScheduleConfig jobSchedules)
    {
        // The id is the key Hangfire stores this job under, so renaming it adds a second recurring
        // job instead of replacing this one. The authority GUID is saved with the job as an
        // argument, and calling this again with another GUID overwrites the stored one.
        RecurringJob.AddOrUpdate<IPkiBrazilDailyReportSyncJob>("IPkiBrazilDailyReportSyncJob.RunAsync",
            j => j.RunAsync(certificationAuthorityId, JobCancellationToken.Null), jobSchedules.PkiBrazilDailyReport);
    }
}
