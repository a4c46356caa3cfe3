/*
 * Invoice lifecycle states numbered 0 to 2, each paired with a Code string.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum InvoiceStatus
    {
        [Code("OPEN")] Open = 0,
        [Code("CLOSED")] Closed = 1,
        [Code("PAID")] Paid = 2
    }
}
