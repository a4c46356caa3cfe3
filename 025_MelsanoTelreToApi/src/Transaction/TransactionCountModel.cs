/*
 * Success and fail counts for one transaction type, together with a parameter string.
 */
using Melsano.TelreTo.Api.Billing;
using System;

namespace Melsano.TelreTo.Api.Transaction
{
	public class TransactionCountModel
	{
		public TransactionTypes Type { get; set; }
		public string Parameter { get; set; }
		public CountEntry Count { get; set; }
	}
}
