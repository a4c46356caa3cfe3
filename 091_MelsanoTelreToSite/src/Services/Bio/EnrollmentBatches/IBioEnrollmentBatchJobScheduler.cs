using System;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches {
    /// <summary>
    /// The run generation is passed with the job so bookkeeping is owned by the run that enqueued
    /// it.
    /// </summary>
    public interface IBioEnrollmentBatchJobScheduler {
        /// <summary>
        /// Enqueues the batch's background job for the given run, carrying the generation that owns the job's bookkeeping.
        /// </summary>
        void Enqueue(Guid batchId, int runGeneration);
    }
}
