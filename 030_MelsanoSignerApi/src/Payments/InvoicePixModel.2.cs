/*
 * Pix payment data: the text form plus a TicketModel for the QR code.
 */
namespace Melsano.Signer.Api.Payments
{
	public class InvoicePixModel
	{
		public string Text { get; set; }
		public TicketModel QrCodeTicket { get; set; }
	}
}
