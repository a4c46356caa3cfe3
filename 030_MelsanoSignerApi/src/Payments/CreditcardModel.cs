/*
 * Stored card summary: id, holder, display number, brand, expiry month and year, description and a
 * selection flag.
 */
using System;

namespace Melsano.Signer.Api.Payments
{
	public class CreditcardModel
	{
		public Guid Id { get; set; }
		public string HolderName { get; set; }
		public string DisplayNumber { get; set; }
		public CreditcardBrandTypes Brand { get; set; }
		public int Month { get; set; }
		public int Year { get; set; }
		public string Description { get; set; }
		public bool IsSelected { get; set; }
	}
}
