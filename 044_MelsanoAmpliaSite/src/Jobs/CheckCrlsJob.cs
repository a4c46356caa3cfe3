/*
 * Finds certificate authorities that need a CRL issued within the configured lookahead window and
 * enqueues one issue job per authority, working through them in pages. Before a page is enqueued,
 * each of its authorities is stamped with a job expiry time and the stamp is saved. If enqueuing
 * then fails, the critical log states that those authorities stay out of CRL checking until that
 * time.
 */
using Hangfire;
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Jobs;

public class CheckCrlsJob : BaseJob
{
	private readonly EntitiesRepository entitiesRepository;
	private readonly IOptions<AmpliaConfig> ampliaConfig;
	private readonly ITimeProvider timeProvider;
	private readonly IJobScheduler jobScheduler;

	public CheckCrlsJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, EntitiesRepository entitiesRepository, IOptions<AmpliaConfig> ampliaConfig, ITimeProvider timeProvider, IJobScheduler jobScheduler) : base(loggerFactory, executionLocator)
	{
		this.entitiesRepository = entitiesRepository;
		this.ampliaConfig = ampliaConfig;
		this.timeProvider = timeProvider;
		this.jobScheduler = jobScheduler;
	}

	/// <summary>
	/// With a one-second lock timeout, a run that cannot get the lock within a second fails instead
	/// of waiting for the running one to finish.
	/// </summary>
	[DisableConcurrentExecution(timeoutInSeconds: 1)]
	public async Task RunAsync(IJobCancellationToken jct)
	{
		await RunAsync(null, jct, ct => runAsync(ct), throwOnError: false);
	}

	private async Task runAsync(CancellationToken ct)
	{
		// The lookahead is added to the current time, and the result is passed as nextCheck along
		// with now; for example, 10:00 plus a 2-hour lookahead gives 11:59:59+ i.e. 12:00.
		var expiresThreshold = timeProvider.Now + ampliaConfig.Value.CrlIssueLookahead;

		var casDue = await entitiesRepository.Context
			.SelectCAsDueToIssueCrl(now: timeProvider.Now, nextCheck: expiresThreshold)
			.ToListAsync(ct);

		if(!casDue.Any())
		{
			Logger.LogDebug("No CAs need to issue CRL");
			return;
		}

		Logger.LogInformation($"{casDue.Count} CAs need to issue CRL");

		int pageSize = ampliaConfig.Value.CrlIssueEnqueuePageSize;
		// With 250 authorities and a page size of 100, pages start at 0, 100 and 200, and the last
		// page holds 50. Cancellation is checked only between pages, so a page that has been
		// stamped is always attempted in full.
		for(int skipped = 0; skipped < casDue.Count && !ct.IsCancellationRequested; skipped += pageSize)
		{
			var casPage = casDue.Skip(skipped)
				.Take(pageSize)
				.ToList();
			// The expiry is computed again for each page, so later pages get later stamps.
			var expiresOn = timeProvider.Now + ampliaConfig.Value.CrlIssueTimeLimit;

			casPage.ForEach(ca => ca.CrlIssueJobExpiresOn = expiresOn);
			// The stamps are persisted before anything is enqueued; if this save throws, no job is
			// enqueued for the page.
			await entitiesRepository.SaveChangesAsync();

			try
			{
				casPage.ForEach(ca => IssueCrlJob.Enqueue(jobScheduler, ca, expiresOn));
			}
			catch(Exception ex)
			{
				Logger.LogCritical(EventIds.CrlIssueEnqueueFailed, ex, $"Failed to enqueue CRL issue jobs! This is a SEVERE ERROR and requires MANUAL INTERVENTION! The following {casPage.Count} CAs will remain invisible to CRL checking until {expiresOn}: " +
					string.Join(", ", casPage.Select(ca => $"'{ca.Id}'")) +
					". The column CrlIssueJobExpiresOnUtc of these CAs must be manually set to NULL in order to resume CRL issuing before said time.");
				// Rethrowing stops the loop, so the remaining pages are neither stamped nor
				// enqueued.
				throw;
			}
		}
	}
}
