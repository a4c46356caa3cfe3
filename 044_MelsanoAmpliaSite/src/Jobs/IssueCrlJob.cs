using System;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Crl = Melsano.Amplia.Site.Entities.Crl;

namespace Melsano.Amplia.Site.Jobs;


/// <summary>
/// Issues, signs and stores one CRL for a CA, then clears the CA's in-flight marker and fans out
/// propagation jobs; runs once per enqueue, not on a schedule.
/// </summary>
public class IssueCrlJob : BaseJob
{

	private readonly EntitiesRepository entitiesRepository;
	private readonly ICAServiceFactory caServiceFactory;
	private readonly BlobStorage blobStorage;
	private readonly ICrlCache crlCache;
	private readonly IOptions<AmpliaConfig> ampliaConfig;
	private readonly SubscriptionCache subscriptionCache;
	private readonly ITimeProvider timeProvider;
	private readonly IJobScheduler jobScheduler;
	private readonly ICrlConsistencyCheckService crlConsistencyCheckService;


	public IssueCrlJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			EntitiesRepository entitiesRepository,
			ICAServiceFactory caServiceFactory,
			BlobStorage blobStorage,
			ICrlCache crlCache,
			IOptions<AmpliaConfig> ampliaConfig,
			SubscriptionCache subscriptionCache,
			ICrlConsistencyCheckService crlConsistencyCheckService,
			ITimeProvider timeProvider,
			IJobScheduler jobScheduler
		) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.caServiceFactory = caServiceFactory;
		this.blobStorage = blobStorage;
		this.crlCache = crlCache;
		this.ampliaConfig = ampliaConfig;
		this.subscriptionCache = subscriptionCache;
		this.timeProvider = timeProvider;
		this.jobScheduler = jobScheduler;
		this.crlConsistencyCheckService = crlConsistencyCheckService;
	}


    public static void Enqueue(IJobScheduler jobScheduler, CA ca, DateTimeOffset expiresOn)
    {
		// The deadline travels as a job argument, so a job that sat in the queue past it is
		// dropped at run time instead of issuing late.
		jobScheduler.Enqueue((IssueCrlJob j) => j.RunAsync(ca.Id, expiresOn, JobCancellationToken.Null));
	}


	/// <summary>
	/// Holds a lock keyed on the first argument (the CA id), so two issue runs for the same CA do
	/// not overlap.
	/// </summary>
	[DisableConcurrentExecutionWithSameArgument(0, 15)]
	public async Task RunAsync(Guid caId, DateTimeOffset expiresOn, IJobCancellationToken jct)
	{
		await base.RunAsync(caId.ToString(), jct, ct => runAsync(caId, expiresOn, ct));
	}


	private async Task runAsync(Guid caId, DateTimeOffset expiresOn, CancellationToken ct)
	{
		var now = timeProvider.Now;
		// Past the deadline the in-flight marker is left set, so the CA can be picked up again by
		// the periodic check instead of this stale run.
		if (now > expiresOn)
		{
			Logger.LogWarning(EventIds.CrlIssueDeadlineMissed, "Aborting job for CA {CAId} because it expired on {ExpiresOn} (the CA is now eligible for selection by the CheckCrls job)", caId, expiresOn);
			return;
		}

		var ca = await entitiesRepository.GetRequiredCAAsync(caId);

		// get the subscription of the CA's key
		var sub = await subscriptionCache.GetAsync(ca.Key.SubscriptionId);

		// Stays null unless a CRL is actually produced; the cache update after saving depends on
		// that.
		byte[]? crlContent = null;

		// CA could have been inactivated, don't do anything with it
		if (!ca.IsActive)
		{
			Logger.LogInformation(EventIds.IssueCrlJobRunnedForInactiveCA, "The CA {CAId} ({CAName}) has been inactivated, aborting CRL issue", ca.Id, ca.Name);
		}
		else
		{
			var lastCrl = await entitiesRepository.GetLastCrlAsync(ca);

			bool issueCrl;
			DateTimeOffset crlNextUpdate;
			if (lastCrl == null)
			{
				// First CRL for the CA: always issued, valid for the full validity from now.
				issueCrl = true;
				crlNextUpdate = now + ca.CrlIssueValidity;
			}
			else
			{
				issueCrl = shouldIssueCrl(ca, lastCrl, out crlNextUpdate);
			}

			if (!issueCrl)
			{
				Logger.LogWarning(EventIds.NewCrlNotNeeded, "The IssueCrl job was invoked for CA {CAId} ({CAName}), which does not presently need to issue a new CRL (this should not happen)", ca.Id, ca.Name);
			}
			else
			{
				Logger.LogInformation(EventIds.IssuingCrl, "Issuing CRL for CA {CAId} ({CAName})", ca.Id, ca.Name);

				// shift nextUpdate by a random time within a configured time window
				if (ampliaConfig.Value.CrlIssueSpreadWindow != TimeSpan.Zero)
				{
					// NextDouble is in [0,1), so the shift lies in [-window/2, +window/2); with a
					// 2 h window it ranges from -1 h to just under +1 h.
					var shift = (new Random().NextDouble() - 0.5) * ampliaConfig.Value.CrlIssueSpreadWindow;
					// A negative shift is only applied if nextUpdate still lands in the future.
					if (crlNextUpdate + shift > now)
					{
						crlNextUpdate += shift;
						Logger.LogDebug($"Applied a random shift to CRL next update of {shift}");
					}
					else
					{
						Logger.LogWarning($"A random shift to CRL next update of {shift} was aborted because it would result in a date on the past.");
					}
				}

				// get the CA's certificate, the CRL number and the signature algorithm
				var caService = caServiceFactory.GetService(ca);
				var caCert = await caService.GetCertificateAsync();
				// Numbers grow by one from the last CRL; the first one starts at the CA's
				// configured initial number.
				var crlNumber = lastCrl != null ? lastCrl.Number + 1 : ca.InitialCrlNumber;
				var signatureAlg = CryptoUtil.GetSignatureAlgorithm(caCert, ca.DigestAlgorithm);

				// get the serial numbers of the revoked certificates
				var certs = await entitiesRepository.Certificates
											.Where(c => c.CAId == ca.Id)
											.WhereIsRevoked(now)
											.ToListAsync(ct);

				// generate the CRL
				var crlGen = new CrlGenerator();
				crlGen.SetIssuer(caCert);
	            crlGen.SetSerialNumber(new BigInteger(crlNumber));
				crlGen.SetThisUpdate(now);
				crlGen.SetNextUpdate(crlNextUpdate);
				crlGen.SetSignatureAlgorithm(signatureAlg);
				certs.ForEach(c =>
				{
					// Every entry uses the unspecified reason; the serial is stored as a decimal
					// string, so a non-numeric value makes Parse throw and aborts the run.
					crlGen.AddEntry(BigInteger.Parse(c.SerialNumber), c.GetDateRevoked(timeProvider), RevocationReasons.Unspecified);
				});

				// now perform the signing phase for the CRL
				var toSignData = crlGen.GenerateToSignBytes();
				// Signing happens through the CA service on the to-be-signed bytes, so the key
				// never has to be loaded here.
				var signature = await caService.SignDataAsync(toSignData, signatureAlg.DigestAlgorithm, ct);

				// set the signature on the generator and generate a new CRL object with the signed content
				crlGen.SetPrecomputedSignature(signature, toSignData);
				var crl = crlGen.Generate();
				crlContent = crl.EncodedValue;

				// do a consistency check on the signed CRL
				if (ampliaConfig.Value.CrlConsistencyCheckEnabled)
					await crlConsistencyCheckService.CheckAsync(caId, crlContent);

				// Here we could signal a checkpoint to the job run. However, Hangfire doesn't allow attributing a
				// different Deadline in this scenario:
				// https://discuss.hangfire.io/t/updating-the-deadline-of-a-running-job/9481
				// Without this checkpoint, we run the risk of doing concurrent CRL issue for the same CA. The
				// second execution will spuriously fail because the CRL will be already up-to-date, so the
				// job scheduler wont accidentally overwrite our precious CRL with an invalid one.
				ct.ThrowIfCancellationRequested();

				// store the blob
				var blobInfo = await blobStorage.PutAndComputeDigestAsync(BlobStorageFolders.Crls, $"{ca.Id}/{crlNumber:D6}", crlContent);
				// Two copies: one under a numbered path per CA, kept per issue, and one under the
				// repository name, overwritten by each new CRL.
				await blobStorage.PutAsync(BlobStorageFolders.LatestCrls, ca.RepositoryName, crlContent);

				// store the CRL metadata
				var newCrl = new Crl()
				{
					CAId = ca.Id,
					Number = crlNumber,
					DateIssued = crl.ThisUpdate,
					DateExpires = crl.NextUpdate,
					RevokedCount = certs.Count,
				};
				newCrl.SetContentInfo(blobInfo);

				// update new crl to latest crl
				entitiesRepository.AddEntity(newCrl);
				// Only tracked here; nothing reaches the database until the save below.
				ca.LatestCrl = newCrl;
			}
		}

		// clean the field used to check in-flight jobs and save changes
		ca.CrlIssueJobExpiresOn = null;

		// Runs on every path that reaches it, including inactive CA and no-CRL-needed, so the
		// in-flight marker is always cleared.
		await entitiesRepository.SaveChangesAsync();

		// if we have a new CRL, store it in the cache
		if (crlContent != null)
			crlCache.Put(ca.RepositoryName, crlContent);

		// enqueue propagation jobs for each blob service
		PropagateCrlJob.EnqueueAll(jobScheduler, ca.RepositoryName, sub.CrlPropagationBlobServices ?? ampliaConfig.Value.CrlPropagationBlobServicesList);
	}


	/// <summary>
	/// Based on the configured job recurrence and the previous CRL dates information, decides whether a new CRL should be issued.
	/// </summary>
	/// <returns>true if a new CRL should be issued.</returns>
	private bool shouldIssueCrl(CA ca, Crl lastCrl, out DateTimeOffset nextUpdate)
	{
		// Looking ahead lets a run that starts a little early still count as on time.
		var triggerTime = timeProvider.Now + ampliaConfig.Value.CrlIssueLookahead;
		// Overlap each CRL keeps past its successor's issue: with validity 7 d and period 1 d, a
		// new CRL is due 6 d before the last one expires.
		var timeToKeep = ca.CrlIssueValidity - ca.CrlIssuePeriod;
		var targetTime = lastCrl.DateExpires - timeToKeep; // target issue date
		// Late case: the target already passed, so the new CRL's validity is counted from now
		// rather than from the missed target.
		if (timeProvider.Now > targetTime)
		{
			Logger.LogWarning(EventIds.CrlTriggeredLate, "Triggered CRL issue for CA {CAId} ({CAName}) after the due date of {CrlTargetIssueDate}. This may indicate a problem in previous issue attempts", ca.Id, ca.Name, targetTime);
			// Issue the CRL now, valid for the full CA interval, as we already missed an issue
			nextUpdate = timeProvider.Now + ca.CrlIssueValidity;
			return true;
		}
		// Timely case: nextUpdate is anchored to the target, so nextUpdate dates stay evenly
		// spaced even if runs drift within the lookahead.
		if (triggerTime > targetTime)
		{
			Logger.LogDebug(EventIds.CrlTriggeredTimely, "Triggered CRL issue for CA {CAId} ({CAName}) in a timely manner", ca.Id, ca.Name);
			// Issue the CRL valid for until its expected replacement (maintaining a constant full CA interval)
			nextUpdate = targetTime + ca.CrlIssueValidity;
			return true;
		}
		// The period has elapsed since the last issue even though the target is not near, which
		// happens after the period is shortened.
		if (triggerTime > lastCrl.DateIssued + ca.CrlIssuePeriod)
		{
			Logger.LogInformation(EventIds.CrlTriggeredEarly, "Triggered CRL issue for CA {CAId} ({CAName}) ahead of time due to a change on the periodicy configuration", ca.Id, ca.Name);
			// Issue the CRL with nextupdate updated, and an additional validity interval extension. The policy on this case is not so clear: we might as well keep using what is left of the current CRL and don't increase the validity interval
			nextUpdate = timeProvider.Now + ca.CrlIssueValidity;
			return true;
		}

		nextUpdate = default;
		return false;
	}
}
