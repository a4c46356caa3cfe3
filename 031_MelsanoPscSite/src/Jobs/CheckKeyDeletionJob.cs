/*
 * Recurring job that finds certificates whose key is not marked deleted and whose last
 * key-deletion check is older than a configured age. For each one it asks the Amplia certificate
 * management service whether the key has been deleted and records the result. Certificates are
 * read in batches, oldest check first, and each batch is saved before the next query. The run ends
 * when a batch comes back short, or when the Hangfire token or a configured maximum duration
 * cancels it.
 */
using System.ComponentModel.DataAnnotations;
using Hangfire;
using Melsano.Abstractions;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Jobs;

public class CheckKeyDeletionJob: BaseJob {
    private readonly AppDbContext                      dbContext;
    private readonly IOptions<AppGeneralConfig>        appConfig;
    private readonly IOptions<JobScheduleConfig>       jobScheduleConfig;
    private readonly ITimeProvider                     timeProvider;
    private readonly IAmpliaCertificateManagementService certificateManagementService;
    private readonly CertificateRepository             certificateRepository;

    public CheckKeyDeletionJob(
        ILoggerFactory                     loggerFactory,
        IExecutionLocator                  executionLocator,
        AppDbContext                       dbContext,
        IOptions<AppGeneralConfig>         appConfig,
        IOptions<JobScheduleConfig>        jobScheduleConfig,
        ITimeProvider                      timeProvider,
        IAmpliaCertificateManagementService certificateManagementService,
        CertificateRepository              certificateRepository
    ) : base(
        loggerFactory,
        executionLocator
    ) {
        this.dbContext                   = dbContext;
        this.appConfig                   = appConfig;
        this.jobScheduleConfig           = jobScheduleConfig;
        this.timeProvider                = timeProvider;
        this.certificateManagementService = certificateManagementService;
        this.certificateRepository       = certificateRepository;
    }

    /// <summary>
    /// Same one-second distributed-lock timeout as the other jobs, so overlapping runs do not
    /// process the same certificates twice at once.
    /// </summary>
    [DisableConcurrentExecution(1)]
    public async Task RunAsync(IJobCancellationToken jct) =>
        await base.RunAsync(null, jct, ct => runAsync(ct), true);

    private async Task runAsync(CancellationToken jobCancellationToken) {
        TimeSpan serviceJobMaxDuration = jobScheduleConfig.Value.CheckKeyDeletionJobMaxDuration;
        // This token fires once CheckKeyDeletionJobMaxDuration has elapsed, which caps the run
        // even when Hangfire never cancels it.
        CancellationToken serviceJobCt = new CancellationTokenSource(serviceJobMaxDuration).Token;
        // Every query, remote call and save below uses this linked token, so work stops on
        // whichever of the two tokens fires first.
        CancellationToken mergedCt = CancellationTokenSource.CreateLinkedTokenSource(
            jobCancellationToken,
            serviceJobCt
        ).Token;

        // For example, with Now at 12:00 and a max age of 24 hours, only certificates last checked
        // before 12:00 on the previous day qualify.
        DateTimeOffset checkBeforeDate = timeProvider.Now - appConfig.Value.KeyDeletionCheckMaxAge;

        try {
            while (true) {
                // Loads at most KeyDeletionCheckBatchSize rows, oldest check first, with
                // PairedDevices loaded eagerly alongside each certificate.
                List<Certificate> batch = await dbContext.Certificates
                    .AsQueryable()
                    .Where(c => !c.IsKeyDeleted
                                && c.DateOfLastKeyDeletionCheckUtc < checkBeforeDate
                    )
                    .OrderBy(c => c.DateOfLastKeyDeletionCheckUtc)
                    .Take(appConfig.Value.KeyDeletionCheckBatchSize)
                    .Include(c => c.PairedDevices)
                    .ToListAsync(mergedCt);

                foreach (Certificate cert in batch) {
                    // Checking cancellation before each certificate stops a long batch before the
                    // next remote call is made.
                    mergedCt.ThrowIfCancellationRequested();
                    // First update the DB check-timestamp, then contact Amplia
                    cert.DateOfLastKeyDeletionCheck = timeProvider.Now;
                    // Because the timestamp is set before the call, a certificate whose check
                    // fails still carries the new timestamp when the batch is saved.
                    try {
                        ManagedCertificate ampliaResponse = await certificateManagementService.GetAsync(
                            cert.ManagedCertificateId,
                            mergedCt
                        );
                        if (ampliaResponse.IsKeyDeleted) {
                            await certificateRepository.MarkKeyDeletedAsync(cert);
                        }
                    } catch (Exception exc) when (exc is not OperationCanceledException occ || occ.CancellationToken != mergedCt) {
                        Logger.LogError(exc, "Failed to verify key deletion of certificate {Id}", cert.Id);
                    }
                }
                // Saving once per batch writes that batch's timestamps and deletion marks, so they
                // are kept if a later batch is cancelled or fails.
                await dbContext.SaveChangesAsync(mergedCt);

                // A short batch means no rows are left: with a batch size of 100, 37 rows end the
                // loop, while exactly 100 trigger another query, which may return nothing.
                if (batch.Count != appConfig.Value.KeyDeletionCheckBatchSize)
                    break;
            }
        } catch (OperationCanceledException occ) when (occ.CancellationToken == serviceJobCt) {
            Logger.LogWarning(
                "Key deletion job interrupted because maximum run time of {MaxDuration} has elapsed",
                serviceJobMaxDuration
            );
            throw;
        }
    }
}
