/*
 * Invoice states reported by a payment gateway, numbered explicitly 0 to 8, each paired with an
 * uppercase Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum GatewayInvoiceStatus
    {
        /// <summary>
        /// Pending is 0, so an unset value of this type reads as Pending.
        /// </summary>
        [Code("PENDING")] Pending = 0,
        [Code("PAID")] Paid = 1,
        [Code("CANCELED")] Canceled = 2,
        [Code("PARTIALLY_PAID")] PartiallyPaid = 3,
        [Code("REFUNDED")] Refunded = 4,
        [Code("EXPIRED")] Expired = 5,
        [Code("AUTHORIZED")] Authorized = 6,
        [Code("IN_PROTEST")] InProtest = 7,
        [Code("CHARGEBACK")] Chargeback = 8
    }
}
