/*
 * Billing query options: type and success filters, an ordering column and a nullable
 * descending-by-total flag.
 */
using Melsano.TelreTo.Api.Transaction;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.Billing
{
	public class BillingRequest
	{
		public bool? TotalDescending { get; set; }
		public List<TransactionTypes> Type { get; set; }
		public bool? Success { get; set; }
		public string OrderingColumn { get; set; }
	}
}
