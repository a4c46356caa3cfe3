/*
 * Pairs a stored card with the date and offset of its automatic charge.
 */
using System;

namespace Melsano.Signer.Api.Payments
{
	public class AutoChargeModel
	{
		public CreditcardModel Creditcard { get; set; }
		public DateTimeOffset ChargeDate { get; set; }
	}
}
