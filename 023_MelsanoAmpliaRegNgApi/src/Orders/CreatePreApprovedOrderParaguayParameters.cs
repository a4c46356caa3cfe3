/*
 * Paraguay variant of the pre-approved order parameters. Format is fixed to Paraguay, and the
 * identification, its type and both name parts are required. Organization fields, application and
 * RUC are optional.
 */
using Melsano.Amplia.Api;
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	[SuppressMessage("Usage", "SA1402:FileMayOnlyContainASingleType", Justification = "Intencional")]
	public class CreatePreApprovedOrderParaguayParameters : CreatePreApprovedOrderParameters
	{
		public override CertificateFormats Format => CertificateFormats.Paraguay;

		/// <summary>
		/// The pattern has no anchors, but RegularExpressionAttribute requires the match to cover
		/// the whole value, so only letters and digits pass: "A1-2" is rejected.
		/// </summary>
		[Required]
		[MaxLength(20)]
		[RegularExpression("[0-9a-zA-Z]*")]
		public string Identification { get; set; }

		[RequiredNonDefault]
		public ParaguayDocumentTypes IdentificationType { get; set; }

		[Required]
		[MaxLength(100)]
		public string GivenNames { get; set; }

		[Required]
		[MaxLength(100)]
		public string Surnames { get; set; }

		[MaxLength(200)]
		public string OrganizationName { get; set; }

		[MaxLength(100)]
		public string OrganizationUnit { get; set; }

		[MaxLength(200)]
		public string Application { get; set; }

		[MaxLength(100)]
		public string OrganizationTitle { get; set; }

		[ParaguayRuc]
		public string OrganizationRuc { get; set; }
	}
}
