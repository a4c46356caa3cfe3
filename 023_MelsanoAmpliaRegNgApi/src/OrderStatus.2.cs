/*
 * Order lifecycle statuses, each with a Code string, numbered 1 (WaitingValidation) through 12
 * (WaitingVideoIdentification) in declared order.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderStatus
    {
        /// <summary>
        /// No member is 0, so default(OrderStatus) matches no named status; inserting a member
        /// anywhere shifts every later value, for example Issued from 10 to 11.
        /// </summary>
        [Melsano.DataAnnotations.Code("W_VAL")]
        WaitingValidation = 1,
        [Melsano.DataAnnotations.Code("I_VAL")]
        InValidation,
        [Melsano.DataAnnotations.Code("W_RES")]
        WaitingResources,
        [Melsano.DataAnnotations.Code("W_CON")]
        WaitingConfirmation,
        [Melsano.DataAnnotations.Code("I_CON")]
        InConfirmation,
        [Melsano.DataAnnotations.Code("CANCELED")]
        Canceled,
        [Melsano.DataAnnotations.Code("PENDING")]
        Pending,
        [Melsano.DataAnnotations.Code("DECLINED")]
        Declined,
        [Melsano.DataAnnotations.Code("W_I")]
        WaitingIssue,
        [Melsano.DataAnnotations.Code("ISSUED")]
        Issued,
        [Melsano.DataAnnotations.Code("REV")]
        Revoked,
        [Melsano.DataAnnotations.Code("W_VID")]
        WaitingVideoIdentification
    }
}
