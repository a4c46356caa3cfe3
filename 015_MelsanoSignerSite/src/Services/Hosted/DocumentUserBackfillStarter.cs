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
	/// On startup, enqueues the <see cref="IDocumentUserDenormalizationJob"/> Hangfire
	/// job when its backfill hasn't completed yet, when the
	/// <c>(UserId, DocumentStatusCode, DocumentUpdateDateUtc)</c> index is missing, or when
	/// the legacy single-column <c>IX_DocumentUsers_UserId</c> index still exists.
	///
	/// When the checks fail at startup, the failure is logged instead of crashing the
	/// host and the job is enqueued anyway.
	/// </summary>
	public class DocumentUserBackfillStarter : IHostedService
	{
		/// <summary>
		/// Compared exactly against sys.indexes names, so this must match the name the job creates.
		/// </summary>
		private const string ListIndexName = "IX_DocumentUsers_UserId_DocumentStatusCode_DocumentUpdateDateUtc";
		private const string LegacyIndexName = "IX_DocumentUsers_UserId";

		private IServiceScopeFactory scopeFactory;
		private IJobScheduler jobScheduler;
		private ILogger<DocumentUserBackfillStarter> logger;

		public DocumentUserBackfillStarter(
			IServiceScopeFactory scopeFactory,
			IJobScheduler jobScheduler,
			ILogger<DocumentUserBackfillStarter> logger)
		{
			this.scopeFactory = scopeFactory;
			this.jobScheduler = jobScheduler;
			this.logger = logger;
		}

		public async Task StartAsync(CancellationToken cancellationToken)
		{
			try
			{
				await using var scope = scopeFactory.CreateAsyncScope();

				var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();

				// The three checks run one after another because a DbContext can't serve
				// concurrent queries.
				bool backfillCompleted = await DocumentUserDenormalizationState
					.QueryBackfillCompletedAsync(db, cancellationToken);

				// For example, a completed backfill with the legacy index still present still
				// enqueues the job.
				bool listIndexExists = await indexExistsAsync(db, ListIndexName, cancellationToken);

				bool legacyIndexExists =
					await indexExistsAsync(db, LegacyIndexName, cancellationToken);

				// Done only when backfill completed, the list-sort index is in place,
				// and the legacy index was already dropped; anything else enqueues
				if (backfillCompleted && listIndexExists && !legacyIndexExists)
				{
					return;
				}

				enqueueSetupJob();
			}
			catch (Exception ex)
			{
				logger.LogWarning(
					ex,
					"Failed to check DocumentUser denormalization/index state on startup; "
					+ "enqueuing the setup job anyway.");

				enqueueSetupJob();
			}
		}

		// Scoped to the table, so a same-named index on some other table can't fool the check
		private static Task<bool> indexExistsAsync(AppDbContext db, string indexName, CancellationToken ct)
		{
			// The {0} argument is sent as a parameter, not spliced into the SQL. EF Core maps
			// scalar raw queries through a column named Value, hence the alias. The unqualified
			// OBJECT_ID name resolves against the caller's default schema.
			return db.Database
				.SqlQueryRaw<int>(
					"SELECT CAST(1 AS int) AS Value FROM sys.indexes "
					+ "WHERE name = {0} AND object_id = OBJECT_ID('DocumentUsers')",
					indexName)
				.AnyAsync(ct);
		}

		/// <summary>
		/// A single job covers backfill, index creation and the legacy drop. It is enqueued
		/// whichever check failed.
		/// </summary>
		private void enqueueSetupJob()
		{
			jobScheduler.Enqueue<IDocumentUserDenormalizationJob>(
				j => j.RunAsync(JobCancellationToken.Null));
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}
	}
}
