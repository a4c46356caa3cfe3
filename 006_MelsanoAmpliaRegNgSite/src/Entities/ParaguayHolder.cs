/*
 * Describes a holder identified by document-type code followed by identification number, and named
 * by given names plus surnames. Gender, saved as a one-character code, picks the grammatical
 * gender. The document type is likewise saved only as its code. The setters for the names, the
 * identification and the organization title each refresh a normalized copy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities
{
	public class ParaguayHolder : Holder
	{
		private string givenNames;
		private string surnames;
		private string identification;
		
		/// <summary>
		/// The code comes from EnumEncoding for IdentificationType, so code "ABC" with
		/// identification "123" yields "ABC123".
		/// </summary>
		public override string Identifier => IdentificationTypeCode + Identification;

		public override string Name => GivenNames + " " + Surnames;

		/// <summary>
		/// A null Gender or any value other than the two listed gives Neutral.
		/// </summary>
		public override GrammaticalGenders GrammaticalGender =>
			Gender switch
			{
				ParaguayGenderTypes.Masculine => GrammaticalGenders.Masculine,
				ParaguayGenderTypes.Feminine => GrammaticalGenders.Feminine,
				_ => GrammaticalGenders.Neutral
			};
		
		[Required, MaxLength(100)]
		public string GivenNames {
			get => givenNames;
			set => NormalizedGivenNames = (givenNames = value)?.DbNormalize();
		}

		[MaxLength(100)]
		public string NormalizedGivenNames { get; private set; }
		
		[Required, MaxLength(100)]
		public string Surnames {
			get => surnames;
			set => NormalizedSurnames = (surnames = value)?.DbNormalize();
		}

		[MaxLength(100)]
		public string NormalizedSurnames { get; private set; }

		[Required, MaxLength(20)]
		[Column("ParaguayHolder_Identification")]
		public string Identification {
			get => identification;
			set => NormalizedIdentification = (identification = value)?.DbNormalize();
		}

		[MaxLength(20)]
		public string NormalizedIdentification { get; private set; }

		/// <summary>
		/// Non-nullable, unlike the other encoded enums, so the code getter below has no null check
		/// and an unset type is encoded from the enum's default value.
		/// </summary>
		[NotMapped]
		public ParaguayDocumentTypes IdentificationType { get; set; }
		
		[Required, MaxLength(3)]
		public string IdentificationTypeCode {
			get => EnumEncoding.GetCode(IdentificationType);
			set => IdentificationType = EnumEncoding.GetValue<ParaguayDocumentTypes>(value);
		}

		[NotMapped]
		public ParaguayGenderTypes? Gender { get; set; }

		/// <summary>
		/// A one-character column; null maps to a null Gender in both directions.
		/// </summary>
		[MaxLength(1)]
		public string GenderCode {
			get => Gender == null ? null : EnumEncoding.GetCode(Gender.Value);
			set => Gender = value == null ? null : EnumEncoding.GetValue<ParaguayGenderTypes>(value);
		}

		[MaxLength(100)]
		public string OrganizationUnit { get; set; }

		[MaxLength(200)]
		public string Application { get; set; }

		private string organizationTitle;
		
		[MaxLength(100)]
		public string OrganizationTitle {
			get => organizationTitle;
			set => NormalizedOrganizationTitle = (organizationTitle = value)?.DbNormalize();
		}

		[MaxLength(100)]
		public string NormalizedOrganizationTitle { get; private set; }
	}
}
