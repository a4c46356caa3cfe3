using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using static Melsano.Spa.Engine.EnumEncoding;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches
{
	/// <summary>
	/// The reconciliation of the enrollment batches: running batches with no live run (orphans) are
	/// re-enqueued, or suspended after repeated sweeps; aborted batches with pending entries have those
	/// entries failed; and the copies are swept.
	///
	/// <para>The orphan sweep counter is only incremented while the batch is still in the state and
	/// generation it was found in, so a run completing in between is not counted.</para>
	/// </summary>
	public partial class BioEnrollmentBatchSweeper
	{
		/// <summary>
		/// The consecutive sweeps a batch can go without any live run before it is suspended.
		/// </summary>
		public const int OrphanSweepsBeforeSuspension = 3;

		public static readonly TimeSpan CopyGracePeriod = TimeSpan.FromHours( 24 );

		private readonly ILogger<BioEnrollmentBatchSweeper> logger;
		private readonly ITimeProvider timeProvider;
		private readonly IOptions<BioConfig> bioConfig;
		private readonly AppDbContext dbContext;
		private readonly BioEnrollmentBatchesRepository repository;
		private readonly BioEnrollmentBatchService batchService;
		private readonly EntitiesRepository entitiesRepository;
		private readonly BlobStorage blobStorage;
		private readonly IBioEnrollmentBatchJobScheduler jobScheduler;
		private readonly IBioEnrollmentBatchJobInspector jobInspector;

		private static readonly BioEnrollmentBatchStates[] runningStates = new[]
		{
			BioEnrollmentBatchStates.Enqueued,
			BioEnrollmentBatchStates.Verifying,
			BioEnrollmentBatchStates.Loading,
			BioEnrollmentBatchStates.Processing
		};

		public BioEnrollmentBatchSweeper(
			ILogger<BioEnrollmentBatchSweeper> logger, ITimeProvider timeProvider,
			IOptions<BioConfig> bioConfig, AppDbContext dbContext, BioEnrollmentBatchesRepository repository,
			BioEnrollmentBatchService batchService, EntitiesRepository entitiesRepository,
			BlobStorage blobStorage, IBioEnrollmentBatchJobScheduler jobScheduler, IBioEnrollmentBatchJobInspector jobInspector )
		{
			this.logger = logger;
			this.timeProvider = timeProvider;
			this.bioConfig = bioConfig;
			this.dbContext = dbContext;
			this.repository = repository;
			this.batchService = batchService;
			this.entitiesRepository = entitiesRepository;
			this.blobStorage = blobStorage;
			this.jobScheduler = jobScheduler;
			this.jobInspector = jobInspector;
		}

		/// <summary>
		/// How long a running batch can go without any sign of a live run before it is considered an
		/// orphan: <see cref="OrphanSweepsBeforeSuspension" /> times the run budget plus the entry timeout.
		/// </summary>
		public static TimeSpan GetOrphanThreshold( BioEnrollmentBatchConfig config ) =>
			OrphanSweepsBeforeSuspension * ( BioEnrollmentBatchRunPolicy.GetRunBudget( config ) +
				BioEnrollmentBatchRunPolicy.GetEntryTimeout( config ) );

		/// <summary>
		/// The reconciliation: when the live jobs could be fully inspected, orphaned batches are handled
		/// and the pending entries of aborted batches are failed; then the copies are swept.
		/// </summary>
		/// <param name="subscriptionId">
		/// When given, the sweep acts on that subscription's batches only.
		/// </param>
		public async Task<BioEnrollmentBatchSweepResult> SweepAsync( Guid? subscriptionId = null, CancellationToken ct = default( CancellationToken ) )
		{
			var result = new BioEnrollmentBatchSweepResult();

			BioEnrollmentBatchLiveJobs liveJobs = null;
			try
			{
				liveJobs = this.jobInspector.GetLiveJobs();
				// An incomplete scan is reported but does not end the sweep, unlike a thrown
				// exception, which returns before the copies phase.
				if ( !liveJobs.Complete )
					result.Failures.Add( "the Hangfire job lists could not be scanned entirely; orphans and aborted batches were not swept" );
			}
			catch ( Exception ex ) when ( !( ex is OperationCanceledException ) )
			{
				this.logger.LogError( ex, "Enrollment batch sweep: the Hangfire jobs could not be inspected; orphans and aborted batches are not swept" );
				result.Failures.Add( "job inspection: " + ex.Message );
				return result;
			}

			// Orphans and aborted batches are only judged against a complete list of live jobs,
			// since a partial list would make batches with a run look orphaned; copies do not
			// depend on the job list and are always swept.
			if ( liveJobs?.Complete == true )
			{
				await runPhaseAsync( "orphans", () => sweepOrphansAsync( subscriptionId, liveJobs, result, ct ), result );
				await runPhaseAsync( "aborted batches", () => sweepAbortedAsync( subscriptionId, liveJobs, result, ct ), result );
			}

			await runPhaseAsync( "copies", () => sweepCopiesAsync( subscriptionId, result, ct ), result );

			return result;
		}

		/// <summary>
		/// One phase of the sweep, isolated: a failure is added to the result's failures rather than
		/// aborting the remaining phases.
		/// </summary>
		private async Task runPhaseAsync( string phase, Func<Task> run, BioEnrollmentBatchSweepResult result )
		{
			try
			{
				await run();
			}
			catch ( Exception ex ) when ( !( ex is OperationCanceledException ) )
			{
				this.logger.LogError( ex, "Enrollment batch sweep: the {Phase} phase failed", phase );
				result.Failures.Add( phase + ": " + ex.Message );
			}
		}

		/// <summary>
		/// Runs the work for one batch, adding a failure to the result with the batch id rather
		/// than stopping the phase.
		/// </summary>
		private async Task forBatchAsync( Guid batchId, string what, Func<Task> run, BioEnrollmentBatchSweepResult result )
		{
			try
			{
				await run();
			}
			catch ( Exception ex ) when ( !( ex is OperationCanceledException ) )
			{
				this.logger.LogError( ex, "Enrollment batch sweep: {What} of BioEnrollmentBatch {BatchId} failed", what, batchId );
				result.Failures.Add( $"{what} of {batchId}: {ex.Message}" );
			}
		}

		/// <summary>
		/// A running batch with no live run of its generation, no pending pause, and no sign of activity
		/// within the orphan threshold has its run enqueued again with the same generation. Once
		/// <see cref="OrphanSweepsBeforeSuspension" /> sweeps in a row found it so, the batch is suspended instead.
		/// </summary>
		private async Task sweepOrphansAsync( Guid? subscriptionId, BioEnrollmentBatchLiveJobs liveJobs, BioEnrollmentBatchSweepResult result, CancellationToken ct )
		{
			var config = this.bioConfig.Value.EnrollmentBatch;
			var now = this.timeProvider.Now;
			var threshold = GetOrphanThreshold( config );
			var codes = runningStates.Select( s => GetCode( s ) ).ToList();

			// AsNoTracking keeps these rows out of the change tracker; all writes go through the
			// repository updates, which check the state and generation again.
			var orphans = await scoped( subscriptionId )
				.Where( b => codes.Contains( b.StateCode ) )
				.AsNoTracking()
				.ToListAsync( ct );

			foreach ( var batch in orphans )
			{
				if ( liveJobs.IsLive( batch.Id, batch.RunGeneration ) )
					continue; // there is a run of this batch's generation

				// A pending pause keeps the batch. Otherwise the last sign is the last run activity (or the
				// creation), or the end of the pause after failed runs, whichever is later
				var delayedUntil = BioEnrollmentBatchRunPolicy.GetPausedUntil( config, batch, now );
				if ( delayedUntil != null )
					continue;

				var lastSign = batch.LastRunActivity ?? batch.DateCreated;
				if ( batch.LastPaused != null && batch.ConsecutiveRunFailures > 0 )
				{
					// After failed runs the batch is deliberately idle until the pause delay ends,
					// so that end counts as activity; otherwise a batch paused longer than the
					// threshold would be treated as orphaned right after its pause.
					var fromPause = batch.LastPaused.Value + BioEnrollmentBatchRunPolicy.GetPauseDelay( config, batch.ConsecutiveRunFailures );
					if ( fromPause > lastSign )
						lastSign = fromPause;
				}
				// With OrphanSweepsBeforeSuspension of 3, a run budget of 10 minutes and an entry
				// timeout of 2 minutes give a threshold of 36 minutes since the last sign.
				if ( now - lastSign < threshold )
					continue;

				// Each batch is isolated, so one failing batch is recorded and the loop moves on
				// to the others.
				await forBatchAsync( batch.Id, "orphan handling", async () =>
				{
					// a batch whose sweeps have exhausted the counter, without a single live run, is suspended
					if ( batch.ConsecutiveOrphanSweeps + 1 >= OrphanSweepsBeforeSuspension )
					{
						var suspended = await this.suspendAsync( batch, $"no run of the batch was found by {OrphanSweepsBeforeSuspension} sweeps in a row" );

						if ( suspended )
						{
							this.logger.LogError( "BioEnrollmentBatch {BatchId} suspended: no run of it was found by {Sweeps} sweeps in a row",
								batch.Id, OrphanSweepsBeforeSuspension );

							result.Suspended.Add( batch.Id );
						}

						return;
					}

					this.logger.LogWarning( "BioEnrollmentBatch {BatchId} ({State}, generation {RunGeneration}) has no run since {LastSign}; enqueuing one",
						batch.Id, batch.State, batch.RunGeneration, lastSign );

					// The run is enqueued with the same generation, so a run that is merely slow
					// and the new one are treated as the same generation by IsLive.
					this.jobScheduler.Enqueue( batch.Id, batch.RunGeneration );
					result.Reenqueued.Add( batch.Id );

					// the counter increments only if the row is in the same state with the same
					// generation as when it was filtered
					await this.repository.TryCountOrphanSweepAsync( batch.Id, batch.State, batch.RunGeneration );
				}, result );
			}
		}

		/// <summary>
		/// Suspends the batch and records the suspension event, in a transaction. Nothing is done if the
		/// batch is no longer in the state and generation it was found in.
		/// </summary>
		private async Task<bool> suspendAsync( BioEnrollmentBatch batch, string reason )
		{
			// Tracked entities from earlier batches of this sweep are dropped so that
			// SaveChangesAsync only writes the suspension event added below, not leftovers from
			// another batch.
			this.dbContext.ChangeTracker.Clear();
			var transaction = await this.dbContext.Database.BeginTransactionAsync();
			try
			{
				// The update is guarded by the state and generation read during filtering; zero
				// rows means a run changed the batch meanwhile, and returning before commit leaves
				// the transaction to roll back on dispose.
				var suspended = await this.repository.TrySuspendAsync( batch.Id, [ batch.State ], batch.RunGeneration );

				if ( suspended == 0 )
					return false;

				this.entitiesRepository.AddEvent( null, EventTypes.BioEnrollmentBatchSuspended, batch, reason );

				await this.dbContext.SaveChangesAsync();
				await transaction.CommitAsync();

				return true;
			}
			finally
			{
				transaction?.Dispose();
			}
		}

		/// <summary>
		/// Aborted batches that still have pending entries and no live run have their pending entries failed.
		/// </summary>
		private async Task sweepAbortedAsync( Guid? subscriptionId, BioEnrollmentBatchLiveJobs liveJobs, BioEnrollmentBatchSweepResult result, CancellationToken ct )
		{
			var aborted = GetCode( BioEnrollmentBatchStates.Aborted );

			var abortedIds = await this.scoped( subscriptionId )
				.Where( b => b.StateCode == aborted &&
					this.dbContext.BioEnrollmentBatchEntries.Any( e => e.BatchId == b.Id && e.DateProcessedUtc == default( DateTime ) ) )
				.Select( b => b.Id )
				.ToListAsync( ct );

			// Any live job of the batch, whatever its generation, leaves its entries alone, since
			// that run may still process them.
			foreach ( var id in abortedIds.Where( id => !liveJobs.Generations.ContainsKey( id ) ) )
				await this.forBatchAsync( id, "failing the pending entries", async () =>
				{
					await this.batchService.FailPendingEntriesOfAbortedBatchAsync( id, ct );
					this.logger.LogWarning( "BioEnrollmentBatch {BatchId}: the pending entries of the aborted batch were failed by the sweeper", id );
					result.AbortedEntriesFailed.Add( id );
				}, result );
		}

		/// <summary>
		/// The batch id of a copy blob name: the name itself, or its first 36 characters when a dash
		/// follows them, parsed as a guid.
		/// </summary>
		private static Guid? tryGetBatchId( string blobName )
		{
			// A name of exactly 36 characters is parsed whole; a longer one only when a dash
			// follows the guid, so other suffixes give no batch id.
			var id = blobName.Length > 36 && blobName[ 36 ] == '-' ? blobName.Substring( 0, 36 ) : blobName;
			// The "D" format accepts only the 36-character dashed form; any other name yields
			// null.
			return Guid.TryParseExact( id, "D", out var guid ) ? (Guid?) guid : null;
		}

		/// <summary>
		/// The batches of the sweep: all of them, or the ones of a subscription.
		/// </summary>
		private IQueryable<BioEnrollmentBatch> scoped( Guid? subscriptionId )
		{
			return subscriptionId == null
				? this.dbContext.BioEnrollmentBatches
				: this.dbContext.BioEnrollmentBatches.Where( b => b.SubscriptionId == subscriptionId.Value );
		}
	}
}
