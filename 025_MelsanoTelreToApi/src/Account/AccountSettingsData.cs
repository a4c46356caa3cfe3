/*
 * Carries a nullable flag for storing transaction details, so a missing value differs from false.
 */
namespace Melsano.TelreTo.Api.Account
{
	public class AccountSettingsData
	{
		public bool? StoreTransactionDetails { get; set; }
	}
}
