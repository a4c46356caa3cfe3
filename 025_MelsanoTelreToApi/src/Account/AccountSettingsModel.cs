/*
 * Holds the store-transaction-details flag as a plain, non-nullable boolean.
 */
namespace Melsano.TelreTo.Api.Account
{
	public class AccountSettingsModel
	{
		public bool StoreTransactionDetails { get; set; }
	}
}
