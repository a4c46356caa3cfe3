/*
 * Describes a holder identified by NIF when one is present, otherwise by identification country
 * code plus identification number, and named by given names plus surnames. The Nif, GivenNames,
 * Surnames and Identification setters each refresh a normalized copy, and several of these
 * properties are mapped to explicitly prefixed column names.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities
{
	public class CaboVerdeHolder : Holder
	{
		private string nif;
		private string givenNames;
		private string surnames;
		private string identification;

		/// <summary>
		/// A null or empty Nif falls back to the concatenation, so country code "XY" with
		/// identification "123" gives "XY123". If both parts are null the result is an empty
		/// string, because string concatenation treats null as empty.
		/// </summary>
		public override string Identifier =>
			string.IsNullOrEmpty(Nif) ? IdentificationCountryCode + Identification : Nif;

		/// <summary>
		/// A null part becomes empty, so a holder with no surnames gets a trailing space.
		/// </summary>
		public override string Name => GivenNames + " " + Surnames;

		public override GrammaticalGenders GrammaticalGender => GrammaticalGenders.Neutral;

		/// <summary>
		/// MinLength passes a null value, so the NIF stays optional, while a present one needs four
		/// to twenty characters.
		/// </summary>
		[MinLength(4)]
		[MaxLength(20)]
		public string Nif {
			get => nif;
			set => NormalizedNif = (nif = value)?.DbNormalize();
		}

		[MaxLength(20)]
		public string NormalizedNif { get; private set; }
		
		[MaxLength(100)]
		[Column("CaboVerdeHolder_GivenNames")]
		public string GivenNames {
			get => givenNames;
			set => NormalizedGivenNames = (givenNames = value)?.DbNormalize();
		}

		[MaxLength(100)]
		[Column("CaboVerdeHolder_NormalizedGivenNames")]
		public string NormalizedGivenNames { get; private set; }
		
		[MaxLength(100)]
		[Column("CaboVerdeHolder_Surnames")]
		public string Surnames {
			get => surnames;
			set => NormalizedSurnames = (surnames = value)?.DbNormalize();
		}

		[MaxLength(100)]
		[Column("CaboVerdeHolder_NormalizedSurnames")]
		public string NormalizedSurnames { get; private set; }

		[MaxLength(200)]
		public string OrganizationTradeName { get; set; }

		[MaxLength(20)]
		[Column("CaboVerdeHolder_Identification")]
		public string Identification {
			get => identification;
			set => NormalizedIdentification = (identification = value)?.DbNormalize();
		}

		[MaxLength(20)]
		[Column("CaboVerdeHolder_NormalizedIdentification")]
		public string NormalizedIdentification { get; private set; }

		[MaxLength(2)]
		public string IdentificationCountryCode { get; set; }

		[MaxLength(100)]
		public string Title { get; set; }

		[MaxLength(100)]
		[Column("CaboVerdeHolder_OrganizationUnit")]
		public string OrganizationUnit { get; set; }

		[Required]
		[MaxLength(2)]
		public string BirthCountryCode { get; set; }

		[MaxLength(100)]
		public string State { get; set; }

		[MaxLength(100)]
		public string Locality { get; set; }
	}
}
