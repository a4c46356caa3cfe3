/*
 * Analysis outcomes numbered from 1, each with a Code; APPRV and REJCT reuse the validation status
 * codes.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes;

public enum BioManualValidationAnalysisOutcomes {
    [Code("APPRV")] Approved = 1,
    [Code("REJCT")] Rejected = 2,
    [Code("NSURE")]  NotSure  = 3,
    [Code("NORSP")] NoResponse = 4,
    [Code("PAUSE")] PausedByAnalyst = 5,
    [Code("CANCL")] Cancelled = 6,
}
