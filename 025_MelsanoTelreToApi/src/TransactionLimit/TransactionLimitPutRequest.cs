/*
 * Update input for an existing limit, chosen by its Required Id; the limit and percentage fields
 * are nullable.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.TransactionLimit
{
	public class TransactionLimitPutRequest
	{
		//
		// Summary:
		//     Id of the TransactionLimit
		[Required]
		public string Id { get; set; }
		public int? Limit { get; set; }
		public int? TolerancePercentage { get; set; }
		public int? WarningPercentage { get; set; }
	}
}
