using Hangfire;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hosted
{
	/// <summary>
	/// On startup, checks whether the
	/// <c>IX_Documents_SubscriptionId_CreationDateUtc</c> index exists, and enqueues the
	/// <see cref="ICreateDocumentsReportIndexJob"/> Hangfire job when it doesn't.
	///
	/// When the check fails (e.g. database not yet reachable when the host boots), the
	/// failure is logged instead of crashing the host and the job is enqueued anyway.
	/// </summary>
	public class DocumentsReportIndexBuilderStarter : IHostedService
	{
		private IServiceScopeFactory scopeFactory;
		private IJobScheduler jobScheduler;
		private ILogger<DocumentsReportIndexBuilderStarter> logger;

		public DocumentsReportIndexBuilderStarter(
			IServiceScopeFactory scopeFactory,
			IJobScheduler jobScheduler,
			ILogger<DocumentsReportIndexBuilderStarter> logger)
		{
			this.scopeFactory = scopeFactory;
			this.jobScheduler = jobScheduler;
			this.logger = logger;
		}

		/// <summary>
		/// The host awaits this before continuing startup, so the index query delays boot.
		/// </summary>
		public async Task StartAsync(CancellationToken cancellationToken)
		{
			try
			{
				// AppDbContext is resolved from its own scope because this hosted service outlives
				// any request. Disposing the scope releases the context.
				await using var scope = scopeFactory.CreateAsyncScope();

				var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();

				// If the index already exists there is nothing to do
				bool exists = await CreateDocumentsReportIndexJob
					.IndexExistsAsync(db.Database, cancellationToken);

				if (exists)
				{
					return;
				}

				enqueueIndexJob();
			}
			catch (Exception ex)
			{
				logger.LogWarning(
					ex,
					"Failed to check {IndexName} state on startup; enqueuing the index creation job anyway.",
					"IX_Documents_SubscriptionId_CreationDateUtc");

				// The job can therefore run against an index that already exists.
				enqueueIndexJob();
			}
		}

		/// <summary>
		/// Each running instance enqueues its own job on start, so several instances booting
		/// together can enqueue several.
		/// </summary>
		private void enqueueIndexJob()
		{
			// Hangfire substitutes the real cancellation token for JobCancellationToken.Null when
			// the job executes.
			jobScheduler.Enqueue<ICreateDocumentsReportIndexJob>(
				j => j.RunAsync(JobCancellationToken.Null));
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}
	}
}
