/*
 * Carries the maximum date for an invoice posting request.
 */
using System;

namespace Melsano.TelreTo.Api.Invoice
{
	public class InvoicePostRequest
	{
		public DateTimeOffset MaxDate { get; set; }
	}
}
