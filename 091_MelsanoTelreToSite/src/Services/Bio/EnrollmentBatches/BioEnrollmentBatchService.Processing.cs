/*
 * Runs one processing pass over a single enrollment batch and turns its outcome into a
 * BioEnrollmentBatchProcessingResult. It first resets the per-run instance fields and warns once
 * if the configured entry timeout or run duration had to be clamped. It then reloads the batch and
 * exits early if the batch is aborted, superseded by a newer run generation, ended or suspended.
 * Otherwise it moves the batch through its stages in order: import the source file, load entries
 * from the archive, then process entries. Exceptions are sorted into concurrent state changes,
 * cancellation or run failures, and run activity is touched both before and after the work.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using Melsano.DataAnnotations;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.IO.Compression;
using CsvHelper;
using CsvHelper.Configuration;
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches
{
    public partial class BioEnrollmentBatchService
    {
        private async Task<BioEnrollmentBatchProcessingResult> processByIdAsync(Guid batchId, int runGeneration, CancellationToken ct)
        {
            // These instance fields hold per-run state, so they are reset here so that nothing
            // carries over from a previous run.
            entryProgressThisRun = false;
            batchLeftProcessing = false;
            suspensionRequested = false;
            runStopwatch = Stopwatch.StartNew();
            runBudget = BioEnrollmentBatchRunPolicy.GetRunBudget(configUv.Value.EnrollmentBatch);
            dispatchedThisRun = false;
            dispatchedCount = 0;

            var config = configUv.Value.EnrollmentBatch;
            var effectiveEntryTimeout = BioEnrollmentBatchRunPolicy.GetEntryTimeout(config);
            // Interlocked.Exchange sets the flag to 1 and returns its old value, so this warning
            // is logged only the first time the timeout is clamped, not once per run.
            if (effectiveEntryTimeout != config.EntryTimeout &&
                Interlocked.Exchange(ref entryTimeoutClampWarned, 1) == 0)
            {
                Logger.LogWarning(
                    "Bio:EnrollmentBatch:EntryTimeout {EntryTimeout} is out of bounds; batch entries use {EffectiveEntryTimeout}",
                    config.EntryTimeout, effectiveEntryTimeout);
            }
            if (runBudget != config.MaxRunDuration &&
                Interlocked.Exchange(ref runBudgetClampWarned, 1) == 0)
            {
                Logger.LogWarning(
                    "Bio:EnrollmentBatch:MaxRunDuration {MaxRunDuration} is out of bounds (MaxRunDuration + EntryTimeout + {Margin} must stay below {LockTimeout}); batch runs use {RunBudget}",
                    config.MaxRunDuration, BioEnrollmentBatchRunPolicy.EntrySaveMargin,
                    BioEnrollmentBatchRunPolicy.LockTimeout, runBudget);
            }

            var batch = await bioEnrollmentBatchRepository.GetByIdAsync(batchId, ct);
            if (batch == null)
            {
                throw new InvalidOperationException($"{nameof(BioEnrollmentBatch)} not found: {batchId}");
            }
            // Stops tracking the loaded batch in this context.
            appDbContext.Entry(batch).State = EntityState.Detached;

            // This check comes before the generation check, so the Pending entries of an aborted
            // batch are failed even by a run whose generation is stale.
            if (batch.State == BioEnrollmentBatchStates.Aborted)
            {
                // The batch was aborted: its Pending entries are failed here.
                await FailPendingEntriesOfAbortedBatchAsync(batch.Id, ct);
                return new BioEnrollmentBatchProcessingResult(true, null, false, false);
            }

            // Superseded by a run that claimed a newer generation: the newer run processes the batch,
            // this one exits without touching it or its entries.
            if (batch.RunGeneration != runGeneration)
            {
                Logger.LogInformation(
                    "BioEnrollmentBatch {BatchId}: run of generation {RunGeneration} superseded by generation {CurrentGeneration}; exiting",
                    batch.Id, runGeneration, batch.RunGeneration);
                return new BioEnrollmentBatchProcessingResult(false, null, false, true);
            }

            // A batch whose DateEnded is set counts as ended even if its state is not final.
            if (batch.State.IsFinal() || batch.DateEnded != null)
            {
                return new BioEnrollmentBatchProcessingResult(true, null, false, false);
            }

            if (batch.State == BioEnrollmentBatchStates.Suspended)
            {
                // Suspended: nothing to run until resumed.
                return new BioEnrollmentBatchProcessingResult(false, null, true, false);
            }

            // This call is paired with the one in the finally block, so run activity is recorded
            // at the start and again whenever the run leaves, including on early return or
            // exception.
            await touchRunActivityAsync(batch.Id);
            Exception? caughtException = null;
            try
            {
                try
                {
                    // Runs on behalf of the batch's subscription and creator.
                    overrideRequestService.OverrideRequestSubscription(batch.SubscriptionId);
                    await overrideRequestService.OverrideRequestAgentAsync(batch.CreatedById);
                    // The source file is imported only while the batch is enqueued or verifying; a run that
                    // resumes an already-loaded batch skips straight to processing.
                    if (
                        batch.State == BioEnrollmentBatchStates.Enqueued ||
                        batch.State == BioEnrollmentBatchStates.Verifying
                    )
                    {
                        // When the outcome is NothingToImport, the batch is moved to Loading only
                        // if it is still Enqueued or Verifying. Any outcome other than a yield or
                        // an abort then falls through to clearing earlier run failures.
                        var importOutcome = await importSourceFileAsync(batch, ct);
                        if (importOutcome == ImportOutcomes.NothingToImport)
                        {
                            await changeStateAsync(batch, BioEnrollmentBatchStates.Loading, new[] { BioEnrollmentBatchStates.Enqueued, BioEnrollmentBatchStates.Verifying });
                        }
                        if (importOutcome == ImportOutcomes.ImportedByAnotherRun)
                        {
                            // Another run imports the source file and carries the batch on: this run yields
                            // without ending or transitioning the batch.
                            return new BioEnrollmentBatchProcessingResult(false, null, false, true);
                        }
                        if (importOutcome == ImportOutcomes.Aborted)
                        {
                            return new BioEnrollmentBatchProcessingResult(true, null, false, false);
                        }

                        await clearRunFailuresAsync(batch);
                    }
                    // These stage checks are separate ifs rather than else branches. A batch whose
                    // state advances in one block can therefore continue into the next block
                    // during the same run.
                    if (batch.State == BioEnrollmentBatchStates.Loading)
                    {
                        // With using declarations, the archive is disposed before its source when
                        // this block ends, in reverse order of opening.
                        using var archiveSource = await openArchiveSourceAsync(batch, ct);
                        using var archive = await archiveSource.OpenAsync();
                        await loadEntriesAsync(batch, archive, ct);
                        await clearRunFailuresAsync(batch);
                    }
                    if (batch.State == BioEnrollmentBatchStates.Processing)
                    {
                        return await processEntriesAsync(batch, ct);
                    }
                }
                catch (BioEnrollmentBatchStateChangedException stateChanged)
                {
                    // The batch was aborted or finalized concurrently.
                    caughtException = stateChanged;
                }
                catch (OperationCanceledException ex) when (ct.IsCancellationRequested)
                {
                    Logger.LogInformation(ex, "Processing of BioEnrollmentBatch {BatchId} was cancelled.", batch.Id);
                }
                catch (Exception ex)
                {
                    caughtException = ex;
                }

                if (caughtException is BioEnrollmentBatchStateChangedException)
                {
                    // CancellationToken.None is passed so that ending the run after a concurrent
                    // state change cannot itself be cancelled.
                    return await endRunAfterStateChangeAsync(batch, CancellationToken.None);
                }

                if (caughtException != null)
                {
                    return await recordRunFailureAsync(batch, caughtException);
                }

                // The batch did not reach processing in this run: the result reflects whether it has ended.
                return new BioEnrollmentBatchProcessingResult(batch.State.IsFinal(), null, false, false);
            }
            finally
            {
                await touchRunActivityAsync(batch.Id);
            }
        }
    }
}
