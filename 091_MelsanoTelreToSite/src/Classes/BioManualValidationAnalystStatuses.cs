/*
 * Analyst availability states numbered from 1, each tagged with a Code.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes;

public enum BioManualValidationAnalystStatuses {
    [Code("ONLIN")]  Online = 1,
    [Code("PAUSD")]  Paused = 2,
    [Code("AWAY")]    Away   = 3,
}
