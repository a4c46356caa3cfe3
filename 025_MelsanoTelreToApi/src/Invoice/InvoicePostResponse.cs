/*
 * Pairs an invoice model with a Created flag.
 */
namespace Melsano.TelreTo.Api.Invoice
{
	public class InvoicePostResponse
	{
		public bool Created { get; set; }
		public InvoiceModel Invoice { get; set; }
	}
}
