/*
 * Identifies one transaction by id, with its date, type and success result.
 */
using System;

namespace Melsano.TelreTo.Api.Transaction
{
	public class TransactionSummary
	{
		public Guid Id { get; set; }
		public DateTimeOffset Date { get; set; }
		public TransactionTypes Type { get; set; }
		public bool Success { get; set; }
	}
}
