/*
 * Sort keys for batch entries; without explicit values, Path is 0.
 */
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches {
    public enum BioEnrollmentBatchEntryOrderBy {
        Path,
        SubjectIdentifier,
        Status,
        DateProcessed
    }
}
