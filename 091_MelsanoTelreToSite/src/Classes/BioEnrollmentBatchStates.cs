using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Zero is Pending, so a batch whose state was never set reads as waiting to be processed.
    /// Completed and Aborted are the two end states.
    /// </summary>
    public enum BioEnrollmentBatchStates
    {
        /// <summary>
        /// State: batch is waiting to be processed.
        /// </summary>
        [Code("PND")]
        Pending = 0,
        /// <summary>
        /// State: batch has not finished being loaded yet.
        /// </summary>
        [Code("LOD")]
        Loading = 1,
        /// <summary>
        /// State: batch entries are being processed to enroll faces.
        /// </summary>
        [Code("PRC")]
        Processing = 2,
        /// <summary>
        /// State: batch has been completed, all entries were processed and the final batch report was created.
        /// </summary>
        [Code("CMP")]
        Completed = 3,
        /// <summary>
        /// State: batch was aborted, interrupting the processing of entries and rolling back any possibly enrolled faces.
        /// An abort reason can be provided to make it clear to callers why the batch has been aborted.
        /// </summary>
        [Code("ABR")]
        Aborted = 4,
        /// <summary>
        /// State: batch run is queued and waits for a worker.
        /// </summary>
        [Code("ENQ")]
        Enqueued = 5,
        /// <summary>
        /// State: batch file is being verified before its entries are loaded.
        /// </summary>
        [Code("VRF")]
        Verifying = 6,
        /// <summary>
        /// State: batch run was paused and may be resumed.
        /// </summary>
        [Code("SUS")]
        Suspended = 7
    }
}
