/*
 * Runs two batched passes over managed certificates, bounded by both the job's cancellation and a
 * configured maximum duration. The first pass replaces a placeholder future expiry date with the
 * validity end read from each certificate. The second pass deletes the keys of certificates whose
 * expiry has passed. Because filling runs first, a certificate whose newly filled date is already
 * past is caught by the deletion pass in the same run. Both passes follow the same cycle: fetch a
 * batch, process each row, remember failures so they are excluded from later fetches, save, and
 * repeat while the batch came back full.
 */
using System.Linq.Expressions;
using Hangfire;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Jobs;

public class CheckStaleManagedCertificatesJob : BaseJob
{
	private readonly ITimeProvider timeProvider;
	private readonly IOptions<JobScheduleConfig> jobScheduleConfig;
	private readonly IOptions<CertificateManagementConfig> certificateManagementConfig;
	private readonly EntitiesRepository entitiesRepository;
	private readonly CertificateManagementService certificateManagementService;
	private readonly KeyService keyService;

	public CheckStaleManagedCertificatesJob(
		ILoggerFactory loggerFactory,
		IExecutionLocator executionLocator,
		ITimeProvider timeProvider,
		IOptions<JobScheduleConfig> jobScheduleConfig,
		IOptions<CertificateManagementConfig> certificateManagementConfig,
		EntitiesRepository entitiesRepository,
		CertificateManagementService certificateManagementService,
		KeyService keyService)
		: base(loggerFactory, executionLocator)
	{
		this.timeProvider = timeProvider;
		this.jobScheduleConfig = jobScheduleConfig;
		this.certificateManagementConfig = certificateManagementConfig;
		this.entitiesRepository = entitiesRepository;
		this.certificateManagementService = certificateManagementService;
		this.keyService = keyService;
	}

	[DisableConcurrentExecution(timeoutInSeconds: 1)]
	public Task RunAsync(IJobCancellationToken jct)
		=> RunAsync(null, jct, ct => runAsync(ct), throwOnError: true);

	private async Task runAsync(CancellationToken jobCancellationToken)
	{
		var maxDuration = jobScheduleConfig.Value.CheckExpiredManagedCertificatesJobMaxDuration;
		// The timed source cancels after maxDuration, and linking it with the job token means
		// either one stops the work.
		var maxDurationCancellationToken = new CancellationTokenSource(maxDuration).Token;
		var ct = CancellationTokenSource.CreateLinkedTokenSource(jobCancellationToken, maxDurationCancellationToken).Token;

		try
		{
			await fillDateExpiresAsync(ct);
			await deleteExpiredCertificateKeysAsync(ct);
		}
		catch(OperationCanceledException) when(maxDurationCancellationToken.IsCancellationRequested)
		{
			// This is reached only when the time budget expired; a cancellation from the scheduler
			// skips the filter and propagates without this log. In both cases the exception
			// continues upward.
			Logger.LogWarning("Expired managed certificate check interrupted because maximum run time of {MaxDuration} has elapsed", maxDuration);
			throw;
		}
	}

	private async Task fillDateExpiresAsync(CancellationToken ct)
	{
		var failedCertList = new List<ManagedCertificate>();
		List<ManagedCertificate> managedCertificatesBatch;
		do
		{
			// Rows still carrying the placeholder date are the ones needing a real date. Rows that
			// already failed are excluded, otherwise a row that always fails would be fetched
			// again on every loop.
			managedCertificatesBatch = await entitiesRepository.ManagedCertificates
				.Where(mc => mc.DateExpiresUtc == Constants.BogusFutureDate.UtcDateTime && !failedCertList.Contains(mc))
				.Take(certificateManagementConfig.Value.ExpirationCheckBatchSize)
				.ToListAsync(ct);

			foreach(var managedCertificate in managedCertificatesBatch)
			{
				// If cancellation happens mid-batch, the exception skips the save below, so dates
				// already set in this batch are not persisted.
				ct.ThrowIfCancellationRequested();

				try
				{
					var pkCert = await certificateManagementService.GetPKCertificateAsync(managedCertificate);
					// Once this is saved, the row no longer matches the placeholder filter and
					// drops out of later fetches.
					managedCertificate.DateExpires = pkCert.ValidityEnd;
				}
				catch(Exception ex)
				{
					Logger.LogError(ex, "Failed to update expiration date ");
					failedCertList.Add(managedCertificate);
				}
			}

			// The loop continues only after a full batch; with a batch size of 100, a fetch
			// returning 100 rows triggers another fetch, while 37 or 0 rows ends the pass.
			await entitiesRepository.SaveChangesAsync(ct);
		}
		while(managedCertificatesBatch.Count == certificateManagementConfig.Value.ExpirationCheckBatchSize);
	}

	private async Task deleteExpiredCertificateKeysAsync(CancellationToken cancellationToken)
	{
		var failedCertList = new List<ManagedCertificate>();
		List<ManagedCertificate> managedCertificatesBatch;
		do
		{
			// The filter matches keys not yet marked deleted. Certificates whose key deletion
			// failed are excluded so the same failing rows are not fetched again.
			managedCertificatesBatch = await entitiesRepository.ManagedCertificates
				.Where(mc => mc.DateExpiresUtc < timeProvider.Now.UtcDateTime && !mc.Key.DateDeletedUtc.HasValue && !failedCertList.Contains(mc))
				.Take(certificateManagementConfig.Value.ExpirationCheckBatchSize)
				.ToListAsync(cancellationToken);

			foreach(var managedCertificate in managedCertificatesBatch)
			{
				cancellationToken.ThrowIfCancellationRequested();

				try
				{
					// A failure here only logs and excludes this certificate, so one bad key does
					// not stop the rest of the batch.
					await keyService.DeleteKeyAsync(managedCertificate.Key, KeyDeletionReasons.Expired);
				}
				catch(Exception ex)
				{
					Logger.LogError(ex, "Failed to delete key for managed certificate {Id}", managedCertificate.Id);
					failedCertList.Add(managedCertificate);
				}
			}

			// Changes from this batch's deletions are saved before the next fetch applies the
			// not-deleted filter again.
			await entitiesRepository.SaveChangesAsync(cancellationToken);
		} while(managedCertificatesBatch.Count == certificateManagementConfig.Value.ExpirationCheckBatchSize);
	}
}
