/*
 * Validation signatures request with the same fields as the confirmation one; only Description is
 * constrained, to 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteValidationSignaturesRequest
	{
		public byte[] AgreementSignature { get; set; }
		public byte[] DossierSignature { get; set; }
		public string State { get; set; }
		[MaxLength(500)]
		public string Description { get; set; }
	}
}
