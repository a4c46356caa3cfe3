/*
 * Agent statuses pinned to 0 through 4 with Code strings; the codes ENE, DIS and SUS recur in
 * SubscriptionStatus, where Enabled is 1 and Disabled is 2 instead.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum RegistrationAgentStatus
    {
        [Melsano.DataAnnotations.Code("ENE")]
        Enabled = 0,
        [Melsano.DataAnnotations.Code("DIS")]
        Disabled = 1,
        [Melsano.DataAnnotations.Code("PEN")]
        Pending = 2,
        [Melsano.DataAnnotations.Code("SUS")]
        Suspended = 3,
        [Melsano.DataAnnotations.Code("CAN")]
        Canceled = 4,
    }
}
