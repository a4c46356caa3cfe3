/*
 * Brazil variant of the pre-approved order parameters: it fixes Format to Brazil, requires a CPF
 * and a name of at most 200 characters, and allows an optional annotation.
 */
using Melsano.Amplia.Api;
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	[SuppressMessage("Usage", "SA1402:FileMayOnlyContainASingleType", Justification = "Intencional")]
	public class CreatePreApprovedOrderBrazilParameters : CreatePreApprovedOrderParameters
	{
		public override CertificateFormats Format => CertificateFormats.Brazil;

		/// <summary>
		/// MaxLength caps the raw string at 11 characters; the Cpf attribute applies its own check
		/// on top.
		/// </summary>
		[Required]
		[MaxLength(11)]
		[Cpf]
		public string Cpf { get; set; }

		[Required]
		[MaxLength(200)]
		public string Name { get; set; }

		[MaxLength(100)]
		public string Annotation { get; set; }
	}
}
