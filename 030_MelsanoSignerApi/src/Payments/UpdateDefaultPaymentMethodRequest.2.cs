/*
 * Chooses a new default payment method type, with an optional card id.
 */
using System;

namespace Melsano.Signer.Api.Payments
{
	public class UpdateDefaultPaymentMethodRequest
	{
		public PaymentMethodTypes Type { get; set; }
		public Guid? CreditcardId { get; set; }
	}
}
