using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Api.Billing
{
	/// <summary>
	/// Success and failure counts for one kind of transaction.
	/// </summary>
	public class CountEntry
	{
		/// <summary>
		/// Number of successful transactions.
		/// </summary>
		public int Success { get; set; }
		/// <summary>
		/// Number of failed transactions.
		/// </summary>
		public int Fail { get; set; }
	}
}
