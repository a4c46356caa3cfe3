/*
 * Pairs a transaction type name with a count.
 */
namespace Melsano.TelreTo.Api.Transaction
{
	public class TransactionSynopsis
	{
		public string TransactionType { get; set; }
		public int Count { get; set; }
	}
}
