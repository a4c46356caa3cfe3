/*
 * Invoice payment by card: the Required Type names the payment kind, beside three optional
 * sub-requests for a token, a new card or an existing card.
 */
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
