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
	/// On startup, checks whether the <c>IX_NotificationAttempts_Failures</c>
	/// index exists, and enqueues the
	/// <see cref="ICreateNotificationFailuresIndexJob"/> Hangfire job when it doesn't.
	///
	/// When the check fails (e.g. database not yet reachable when the host boots),
	/// the failure is logged instead of crashing the host and the job is enqueued anyway.
	/// </summary>
	public class NotificationFailuresIndexBuilderStarter : IHostedService
	{
		private IServiceScopeFactory scopeFactory;
		private IJobScheduler jobScheduler;
		private ILogger<NotificationFailuresIndexBuilderStarter> logger;

		public NotificationFailuresIndexBuilderStarter(
			IServiceScopeFactory scopeFactory,
			IJobScheduler jobScheduler,
			ILogger<NotificationFailuresIndexBuilderStarter> logger)
		{
			this.scopeFactory = scopeFactory;
			this.jobScheduler = jobScheduler;
			this.logger = logger;
		}

		/// <summary>
		/// The host awaits this, so the existence query runs during boot.
		/// </summary>
		public async Task StartAsync(CancellationToken cancellationToken)
		{
			try
			{
				// Uses a dedicated scope because AppDbContext is scoped and this service isn't
				// request-bound.
				await using var scope = scopeFactory.CreateAsyncScope();

				var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();

				// If the index already exists there is nothing to do
				bool exists = await CreateNotificationFailuresIndexJob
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
					"IX_NotificationAttempts_Failures");

				// Enqueued without knowing the state, so the job may find the index already
				// present.
				enqueueIndexJob();
			}
		}

		/// <summary>
		/// Each running instance enqueues its own job when it starts.
		/// </summary>
		private void enqueueIndexJob()
		{
			jobScheduler.Enqueue<ICreateNotificationFailuresIndexJob>(
				j => j.RunAsync(JobCancellationToken.Null));
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}
	}
}
