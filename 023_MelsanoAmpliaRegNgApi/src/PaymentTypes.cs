using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Payment method of an order. Here the catch-all Others is 7, unlike the reason enums, whose
    /// Other is 100. New members take 8 onward.
    /// </summary>
    public enum PaymentTypes
    {
        /// <summary>
        /// Credit card
        /// </summary>
        [Code("CREDIT")]
        CreditCard = 1,
        /// <summary>
        /// Prepaid credit
        /// </summary>
        [Code("PCREDIT")]
        PrepaidCredit = 2,
        /// <summary>
        /// Billing, account receivable
        /// </summary>
        [Code("BILLAR")]
        BillingAR = 3,
        /// <summary>
        /// Voucher
        /// </summary>
        [Code("VOUCHER")]
        Voucher = 4,
        /// <summary>
        /// PIX
        /// </summary>
        [Code("PIX")]
        Pix = 5,
        /// <summary>
        /// Cash
        /// </summary>
        [Code("CASH")]
        Cash = 6,
        /// <summary>
        /// Others
        /// </summary>
        [Code("OTHERS")]
        Others = 7,
        // Members the site (006) uses.
        [Code("CC")] CreditCart = 8,
        [Code("IBA")] InvoiceByAr = 9,
        [Code("MONEY")] Money = 10,
    }
}
