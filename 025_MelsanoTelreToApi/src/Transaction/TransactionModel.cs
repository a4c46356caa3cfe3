/*
 * Adds a free-text details string to a transaction summary.
 */
namespace Melsano.TelreTo.Api.Transaction
{
	public class TransactionModel : TransactionSummary
	{
		public string Details { get; set; }
	}
}
