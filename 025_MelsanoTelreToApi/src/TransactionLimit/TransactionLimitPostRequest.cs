/*
 * Creation input for a transaction limit; only the type code is Required, while the limit and both
 * percentages are nullable and Overwrite is a plain flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.TransactionLimit
{
	public class TransactionLimitPostRequest
	{
		//
		// Summary:
		//     Code for the TransactionType
		[Required]
		public string TransactionTypeCode { get; set; }
		public string UserId { get; set; }
		public string Parameter { get; set; }
		public int? Limit { get; set; }
		public int? TolerancePercentage { get; set; }
		public int? WarningPercentage { get; set; }
		public bool Overwrite { get; set; }
	}
}
