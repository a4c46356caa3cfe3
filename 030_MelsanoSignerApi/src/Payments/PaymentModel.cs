/*
 * PaymentMethodModel pairs an optional method type with a card; PaymentModel records one payment's
 * date, method, currency, success flag, LrCode and value.
 */
using System;

namespace Melsano.Signer.Api.Payments
{
	public class PaymentMethodModel
	{
		public PaymentMethodTypes? Type { get; set; }
		public CreditcardModel Creditcard { get; set; }
	}

	public class PaymentModel
	{
		public DateTimeOffset Date { get; set; }

		public PaymentMethodTypes PaymentMethod { get; set; }

		public CurrencyTypes Currency { get; set; }
		public bool Success { get; set; }
		public string LrCode { get; set; }
		public decimal Value { get; set; }
	}
}
