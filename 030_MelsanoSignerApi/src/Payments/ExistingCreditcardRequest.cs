/*
 * The nullable id lets Required reject an omitted card; SetAsDefault defaults to false.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Payments
{
	public class ExistingCreditcardRequest
	{
		[Required]
		public Guid? CreditcardId { get; set; }

		public bool SetAsDefault { get; set; }
	}
}
