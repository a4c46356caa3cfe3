/*
 * Subscription statuses pinned to 1 through 5 with three-letter codes; none is 0, so the default
 * matches no status.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SubscriptionStatus
    {
        [Melsano.DataAnnotations.Code("ENE")]
        Enabled = 1,
        [Melsano.DataAnnotations.Code("DIS")]
        Disabled = 2,
        [Melsano.DataAnnotations.Code("SUS")]
        Suspended = 3,
        [Melsano.DataAnnotations.Code("ACA")]
        AccreditationCanceled = 4,
        [Melsano.DataAnnotations.Code("ACC")]
        Accreditation = 5
    }
}
