/*
 * Picks a stored card by id; the nullable id is Required, so null fails validation.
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
