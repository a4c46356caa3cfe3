/*
 * Deletes the key reserved for a managed-certificate issue session once the session has expired
 * without producing a certificate. Schedule queues the job 15 minutes after the session expires,
 * passing the key id. The job returns early if the key is already deleted or if the target
 * certificate exists; otherwise it deletes the key with the IssueSessionExpiration reason.
 */
using System.Linq.Expressions;
using Hangfire;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Jobs;

public class CleanupIssueSessionJob : BaseJob
{
	// Wait before aborting to give time for the issue job to complete
	private static readonly TimeSpan CleanupDelayAfterSessionExpiration = TimeSpan.FromMinutes(15);

	private readonly EntitiesRepository entitiesRepository;
	private readonly KeyService keyService;
	private readonly ILogger<CleanupIssueSessionJob> logger;

	public CleanupIssueSessionJob(
		ILoggerFactory loggerFactory,
		IExecutionLocator executionLocator,
		EntitiesRepository entitiesRepository,
		KeyService keyService,
		ILogger<CleanupIssueSessionJob> logger)
		: base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.keyService = keyService;
		this.logger = logger;
	}

	public static void Schedule(ManagedCertificateIssueSession session)
		=> BackgroundJob.Schedule<CleanupIssueSessionJob>(
			j => j.RunAsync(session.KeyId, JobCancellationToken.Null),
			session.ExpiresOn.Add(CleanupDelayAfterSessionExpiration));

	/// <summary>
	/// The lock is keyed on the key id (argument 0), so cleanups for different keys can run in
	/// parallel.
	/// </summary>
	[DisableConcurrentExecutionWithSameArgument(0)]
	public async Task RunAsync(Guid keyId, IJobCancellationToken jct)
	{
		await RunAsync(keyId.ToString(), jct, ct => runAsync(keyId, ct), throwOnError: true);
	}

	private async Task runAsync(Guid keyId, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();

		// Deleted keys are loaded too, so a key already deleted ends in the check below.
		var key = await entitiesRepository.GetRequiredKeyAsync(keyId, includeDeleted: true);
		if(key.IsDeleted)
		{
			logger.LogWarning("Key {keyId} was already deleted on {DateDeleted}, aborting job", key.Id, key.DateDeleted);
			return;
		}

		ct.ThrowIfCancellationRequested();

		// Value throws InvalidOperationException when the key has no certificate id to be issued.
		var managedCert = await entitiesRepository.GetManagedCertificateAsync(key.ManagedCertificateToBeIssuedId.Value);

		// An existing certificate means issuing finished and the key is in use, so it is kept.
		if(managedCert is not null)
		{
			Logger.LogInformation("Issue process for managedCertificate {managedCertificateId} was completed.", key.ManagedCertificateToBeIssuedId);
			return;
		}

		ct.ThrowIfCancellationRequested();

		await keyService.DeleteKeyAsync(key, KeyDeletionReasons.IssueSessionExpiration);
	}
}
