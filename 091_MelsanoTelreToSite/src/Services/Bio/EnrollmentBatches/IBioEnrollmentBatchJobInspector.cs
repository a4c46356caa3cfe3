namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches {
    /// <summary>
    /// Instance introspection over the batch jobs that are still live.
    /// </summary>
    public interface IBioEnrollmentBatchJobInspector {
        /// <summary>
        /// Reports the batch jobs that are still live on this instance.
        /// </summary>
        BioEnrollmentBatchLiveJobs GetLiveJobs();
    }
}
