/*
 * Lifecycle states of a bio session; BioSessionSummary.Status derives one from the session's dates
 * and success flag.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum BioSessionStatus
    {
        Pending = 1,
        Started = 2,
        Success = 3,
        Failed = 4,
        Expired = 5,
    }
}
