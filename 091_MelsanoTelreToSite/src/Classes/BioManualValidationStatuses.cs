/*
 * Manual validation lifecycle states numbered from 1, so 0 is not a member; each has a Code, and
 * APPRV and REJCT match the analysis outcome codes.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes;

public enum BioManualValidationStatuses {
    [Code("PENDG")]          Pending       = 1,
    [Code("ANLYS")]       InAnalysis    = 2,
    [Code("APPRV")]         Approved      = 3,
    [Code("REJCT")]         Rejected      = 4,
    [Code("EXPRD")]          Expired       = 5,
    [Code("ABAND")]        Abandoned     = 6,
    [Code("CNFLT")]       Conflicted    = 7,
}
