/*
 * An optional default payment method type and a list of credit cards.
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
