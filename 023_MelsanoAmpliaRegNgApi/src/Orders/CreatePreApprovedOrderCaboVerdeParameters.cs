/*
 * Cabo Verde variant of the pre-approved order parameters. Format is fixed to CaboVerde, and
 * CountryCode is the only required field. The rest are optional name, identity, organization and
 * location fields bounded by length and pattern checks.
 */
using Melsano.Amplia.Api;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	[SuppressMessage("Usage", "SA1402:FileMayOnlyContainASingleType", Justification = "Intencional")]
	public class CreatePreApprovedOrderCaboVerdeParameters : CreatePreApprovedOrderParameters
	{
		public override CertificateFormats Format => CertificateFormats.CaboVerde;

		/// <summary>
		/// Digits only, 4 to 20 characters long. A null value passes all three checks, while an
		/// empty string passes the pattern but fails MinLength.
		/// </summary>
		[MinLength(4)]
		[MaxLength(20)]
		[RegularExpression("^[0-9]*$")]
		public string Nif { get; set; }

		[MaxLength(100)]
		public string GivenNames { get; set; }

		[MaxLength(100)]
		public string Surnames { get; set; }

		[MaxLength(200)]
		public string OrganizationTradeName { get; set; }

		/// <summary>
		/// Letters and digits only, so "AB12" passes while "AB-12" fails the pattern.
		/// </summary>
		[MinLength(4)]
		[MaxLength(20)]
		[RegularExpression("^[0-9a-zA-Z]*$")]
		public string Identification { get; set; }

		[CountryCode]
		public string IdentificationCountryCode { get; set; }

		[MaxLength(100)]
		public string Title { get; set; }

		[MaxLength(100)]
		public string OrganizationUnit { get; set; }

		[MaxLength(200)]
		public string Organization { get; set; }

		[Required]
		[CountryCode]
		public string CountryCode { get; set; }

		[MaxLength(100)]
		public string State { get; set; }

		[MaxLength(100)]
		public string Locality { get; set; }
	}
}
