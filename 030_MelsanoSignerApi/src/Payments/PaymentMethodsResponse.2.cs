/*
 * The default payment method type, if any, and the list of stored cards.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Payments
{
	public class PaymentMethodsResponse
	{
		public PaymentMethodTypes? DefaultPaymentMethodType { get; set; }
		public List<CreditcardModel> Creditcards { get; set; }
	}
}
