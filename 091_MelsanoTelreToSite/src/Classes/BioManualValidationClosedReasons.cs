/*
 * Closing reasons start at 1, so Expired is 2 and NoResponse is 3.
 */
namespace Melsano.TelreTo.Site.Classes;

public enum BioManualValidationClosedReasons {
    Abandoned = 1,
    Expired,
    NoResponse,
}
