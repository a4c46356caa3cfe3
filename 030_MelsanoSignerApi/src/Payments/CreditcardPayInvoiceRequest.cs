/*
 * Pays an invoice by card: a required payment type plus three optional card shapes, token, new
 * card or existing card.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Payments
{
	public class CreditcardPayInvoiceRequest
	{
		[Required]
		public CreditcardPaymentTypes Type { get; set; }

		public TokenCreditcardRequest TokenCreditcard { get; set; }
		public CreditcardCreateRequest NewCreditcard { get; set; }
		public ExistingCreditcardRequest ExistingCreditcard { get; set; }
	}
}
