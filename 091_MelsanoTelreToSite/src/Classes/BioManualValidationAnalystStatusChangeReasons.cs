/*
 * Three change reasons numbered from 1: the analyst's own action or one of two timeouts.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes;

public enum BioManualValidationAnalystStatusChangeReasons {
    [Code("ANACT")] AnalystAction = 1,
    [Code("RESTO")] ResponseTimeout = 2,
    [Code("STALE")] PresenceTimeout = 3,
}
