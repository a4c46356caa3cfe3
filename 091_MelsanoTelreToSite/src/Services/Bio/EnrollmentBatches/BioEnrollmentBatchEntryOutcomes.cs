/*
 * Batch entry outcomes without explicit values, so Succeeded is 0, the default.
 */
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches {
    public enum BioEnrollmentBatchEntryOutcomes {
        Succeeded,
        Failed,
        Deferred,
        Exhausted,
        Skipped,
        Unrecorded,
        TransactionLimitReached
    }
}
