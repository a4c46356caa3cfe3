/*
 * Defines the four private outcomes an import attempt in this service can report.
 */
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

public partial class BioEnrollmentBatchService
{
    private enum ImportOutcomes
    {
        NothingToImport,
        Imported,
        ImportedByAnotherRun,
        Aborted
    }
}
