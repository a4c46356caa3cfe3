using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Numeric order is not lifecycle order: 12 and 13 are waiting states placed after Issued and
    /// Revoked, so don't compare statuses with &lt; or &gt;.
    /// </summary>
    public enum OrderStatus
    {
        [Code("W_VAL")]
        WaitingValidation = 1,
        [Code("I_VAL")]
        InValidation = 2,
        [Code("W_RES")]
        WaitingResources = 3,
        [Code("W_CON")]
        WaitingConfirmation = 4,
        [Code("I_CON")]
        InConfirmation = 5,
        [Code("CANCELED")]
        Canceled = 6,
        [Code("PENDING")]
        Pending = 7,
        [Code("DECLINED")]
        Declined = 8,
        [Code("W_I")]
        WaitingIssue = 9,
        [Code("ISSUED")]
        Issued = 10,
        [Code("REV")]
        Revoked = 11,
        [Code("W_VID")]
        WaitingVideoIdentification = 12,
        [Code("W_ONIS")]
        WaitingOnlineIssue = 13,
    }
}
