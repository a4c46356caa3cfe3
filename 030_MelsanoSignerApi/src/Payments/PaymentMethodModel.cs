/*
 * A payment method: optional method type and an associated card model.
 */
namespace Melsano.Signer.Api.Payments
{
	public class PaymentMethodModel
	{
		public PaymentMethodTypes? Type { get; set; }
		public CreditcardModel Creditcard { get; set; }
	}
}
