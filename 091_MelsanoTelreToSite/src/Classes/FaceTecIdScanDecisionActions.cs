/*
 * Actions an ID scan decision can take; zero is not one of them.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecIdScanDecisionActions
    {
        Passthrough = 1,
        ForceRetry = 2,
        EarlyAbort = 3,
        Selected = 4,
    }
}
