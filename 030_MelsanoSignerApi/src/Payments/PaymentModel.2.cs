/*
 * Record of a payment: date, method, currency, success flag, an LrCode string and the amount as a
 * decimal.
 */
using System;

namespace Melsano.Signer.Api.Payments
{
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
