/*
 * Extends an invoice summary with per-type transaction counts.
 */
using Melsano.TelreTo.Api.Transaction;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.Invoice
{
	public class InvoiceModel : InvoiceSummary
	{
		public List<TransactionCountModel> Transactions { get; set; }
	}
}
