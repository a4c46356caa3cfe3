/*
 * Payment methods, each tagged with an upper-case Code string and valued 1 (CreditCard) through 7
 * (Others) in declared order; none is 0, so the default names no method.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum PaymentTypes
    {
        [Melsano.DataAnnotations.Code("CREDIT")]
        CreditCard = 1,
        [Melsano.DataAnnotations.Code("PCREDIT")]
        PrepaidCredit,
        [Melsano.DataAnnotations.Code("BILLAR")]
        BillingAR,
        [Melsano.DataAnnotations.Code("VOUCHER")]
        Voucher,
        [Melsano.DataAnnotations.Code("PIX")]
        Pix,
        [Melsano.DataAnnotations.Code("CASH")]
        Cash,
        [Melsano.DataAnnotations.Code("OTHERS")]
        Others,
    }
}
