/*
 * Transaction filters: a list of types, a nullable success flag and a nullable invoice id.
 */
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.Transaction
{
	public class TransactionRequest
	{
		public List<TransactionTypes> Type { get; set; }
		public bool? Success { get; set; }
		public Guid? InvoiceId { get; set; }
	}
}
