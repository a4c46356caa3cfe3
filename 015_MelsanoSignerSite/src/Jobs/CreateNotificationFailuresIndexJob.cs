/*
 * Builds a filtered index on NotificationAttempts as a background job. The index covers only rows
 * whose IsSuccess is 0 and is keyed by channel code, then by newest attempt date and id first. If
 * sys.indexes already lists it, the run ends early. Otherwise the engine edition decides between
 * an ONLINE and an OFFLINE build, and the command timeout is raised beforehand. An online build
 * that fails with a SqlException other than a timeout is retried OFFLINE. The outcome and elapsed
 * seconds are logged, and failures are rethrown.
 */
using Hangfire;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Configuration;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Diagnostics;

namespace Melsano.Signer.Site.Jobs
{
	public class CreateNotificationFailuresIndexJob : BaseJob, ICreateNotificationFailuresIndexJob
	{
		private readonly ILogger<CreateNotificationFailuresIndexJob> logger;
		private readonly AppDbContext db;
		private readonly IOptions<AppGeneralConfig> generalConfig;

		/// <summary>
		/// This constant must match the name written literally in CreateIndexSqlTemplate, because
		/// the existence check uses this constant and the build uses the literal.
		/// </summary>
		public const string IndexName = "IX_NotificationAttempts_Failures";

		private const int DefaultIndexCommandTimeoutSeconds = 7200;
		private const int SqlCommandTimeoutErrorNumber = -2;

		/// <summary>
		/// The WHERE clause keeps successful attempts out of the index, so it holds only failures.
		/// {0} is filled with ON or OFF by string.Format.
		/// </summary>
		private const string CreateIndexSqlTemplate = @"CREATE INDEX [IX_NotificationAttempts_Failures] ON [NotificationAttempts] ([ChannelCode] ASC, [AttemptDateUtc] DESC, [Id] DESC)
WHERE [IsSuccess] = CAST(0 AS bit)
WITH (ONLINE = {0}, SORT_IN_TEMPDB = ON)";

		public CreateNotificationFailuresIndexJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			ILogger<CreateNotificationFailuresIndexJob> logger,
			AppDbContext db,
			IOptions<AppGeneralConfig> generalConfig)
			: base(loggerFactory, executionLocator)
		{
			this.logger = logger;
			this.db = db;
			this.generalConfig = generalConfig;
		}

		// ONLINE = ON requires an Enterprise-equivalent engine edition: Enterprise/Developer/Evaluation (3),
		// Azure SQL Database (5) or Azure SQL Managed Instance (8).
		private static bool isOnlineEligible(int? engineEdition) =>
			engineEdition is 3 or 5 or 8;

		/// <summary>
		/// Static and taking a DatabaseFacade, so it can run without a job instance. The index name
		/// is passed as a query parameter, and AnyAsync is true only if the index exists on
		/// NotificationAttempts.
		/// </summary>
		public static Task<bool> IndexExistsAsync(DatabaseFacade database, CancellationToken ct) =>
			database.SqlQueryRaw<int>(@"SELECT CAST(1 AS int) AS Value FROM sys.indexes WHERE name = {0} AND object_id = OBJECT_ID('NotificationAttempts')", IndexName)
				.AnyAsync(ct);

		public async Task RunAsync(IJobCancellationToken jct) => await base.RunAsync(
			nameof(CreateNotificationFailuresIndexJob),
			jct,
			runAsync,
			true);

		private async Task runAsync(CancellationToken ct)
		{
			if (await IndexExistsAsync(db.Database, ct))
			{
				logger.LogInformation("{IndexName} already exists on NotificationAttempts; skipping creation.", IndexName);
				return;
			}

			// SERVERPROPERTY is read as a nullable int; a null result is not in the eligible set,
			// so the build would run OFFLINE.
			var engineEdition = await db.Database.SqlQueryRaw<int?>(@"SELECT CAST(SERVERPROPERTY('EngineEdition') AS int) AS Value").SingleAsync(ct);

			var onlineEligible = isOnlineEligible(engineEdition);
			logger.LogInformation(
				"Creating {IndexName} on NotificationAttempts. EngineEdition: {EngineEdition}, attempting ONLINE build: {OnlineEligible}",
				IndexName, engineEdition, onlineEligible);

			var configuredTimeout = generalConfig.Value.NotificationFailuresIndexCommandTimeoutSeconds;
			// Later commands on this context get this limit. A configured value of 0 or below is
			// replaced by 7200 seconds, so -1 also gives two hours.
			db.Database.SetCommandTimeout(TimeSpan.FromSeconds(configuredTimeout > 0 ? configuredTimeout : DefaultIndexCommandTimeoutSeconds));

			var stopwatch = Stopwatch.StartNew();
			try
			{
				if (onlineEligible)
				{
					await createOnlineFallingBackToOfflineAsync(engineEdition, ct);
				}
				else
				{
					logger.LogWarning(
						"EngineEdition {EngineEdition} does not support ONLINE index builds; building {IndexName} OFFLINE, which blocks inserts into NotificationAttempts until it finishes.",
						engineEdition, IndexName);
					await createIndexAsync(online: false, ct);
				}
			}
			catch (Exception ex) when (!ct.IsCancellationRequested)
			{
				// Reached only while the token is not cancelled; a cancelled run falls to the next
				// catch and is logged as a cancellation. Both branches rethrow.
				logger.LogError(ex, "Failed to create {IndexName} on NotificationAttempts after {ElapsedSeconds}s.", IndexName, stopwatch.Elapsed.TotalSeconds);
				throw;
			}
			catch (Exception)
			{
				logger.LogInformation("Creation of {IndexName} was cancelled after {ElapsedSeconds}s; it will be retried.", IndexName, stopwatch.Elapsed.TotalSeconds);
				throw;
			}

			logger.LogInformation("{IndexName} created successfully in {ElapsedSeconds}s.", IndexName, stopwatch.Elapsed.TotalSeconds);
		}

		private async Task createOnlineFallingBackToOfflineAsync(int? engineEdition, CancellationToken ct)
		{
			try
			{
				await createIndexAsync(online: true, ct);
			}
			catch (SqlException ex) when (ex.Number != SqlCommandTimeoutErrorNumber && !ct.IsCancellationRequested)
			{
				logger.LogWarning(ex,
					"ONLINE build of {IndexName} failed even though EngineEdition {EngineEdition} looked eligible; falling back to an OFFLINE build, which blocks inserts into NotificationAttempts until it finishes.",
					IndexName, engineEdition);
				// Only non-timeout SQL errors outside cancellation lead here. The OFFLINE retry
				// runs under the same raised command timeout.
				await createIndexAsync(online: false, ct);
			}
		}

		private Task<int> createIndexAsync(bool online, CancellationToken ct)
		{
			var sql = string.Format(CreateIndexSqlTemplate, online ? "ON" : "OFF");
			return db.Database.ExecuteSqlRawAsync(sql, ct);
		}
	}
}
