/*
 * Confirmation signatures request: dossier and agreement signatures, a State, and an optional
 * description of at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CompleteConfirmationSignaturesRequest
	{
		public byte[] DossierSignature { get; set; }
		public byte[] AgreementSignature { get; set; }
		public string State { get; set; }
		[MaxLength(500)]
		public string Description { get; set; }
	}
}
