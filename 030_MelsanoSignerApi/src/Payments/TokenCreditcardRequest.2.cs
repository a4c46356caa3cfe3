/*
 * Card given as a token: token up to 200 characters, last four digits up to 4, and brand, all
 * Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Payments
{
	public class TokenCreditcardRequest
	{
		[Required]
		[MaxLength(200)]
		public string Token { get; set; }
		[Required]
		[MaxLength(4)]
		public string LastFourDigits { get; set; }
		[Required]
		public CreditcardBrandTypes Brand { get; set; }
	}
}
