/*
 * Identifies an invoice by id and name, with its creation and maximum dates.
 */
using System;

namespace Melsano.TelreTo.Api.Invoice
{
	public class InvoiceSummary
	{
		public Guid Id { get; set; }
		public DateTimeOffset DateCreated { get; set; }
		public DateTimeOffset MaxDate { get; set; }
		public string Name { get; set; }
	}
}
