/*
 * Names the transaction limit to delete by its string id.
 */
namespace Melsano.TelreTo.Api.TransactionLimit
{
	public class TransactionLimitDeleteRequest
	{
		public string Id { get; set; }
	}
}
