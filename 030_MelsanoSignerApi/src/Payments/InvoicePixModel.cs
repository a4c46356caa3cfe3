/*
 * Invoice payment data pairing a text value with a QrCodeTicket.
 */
namespace Melsano.Signer.Api.Payments
{
    public class InvoicePixModel
    {
        public string Text { get; set; }
        public TicketModel QrCodeTicket { get; set; }
    }
}
