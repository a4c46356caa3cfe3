/*
 * Describes a holder identified by CPF whose display name is its full name, adding
 * identity-document and registration fields to the shared Holder base. Setting FullName also
 * refreshes NormalizedFullName, and the identification type is persisted only as a short code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities
{
	public class BrazilHolder : Holder
	{
		private string fullName;
		
		public override string Identifier => Cpf;

		public override string Name => FullName;

		public override GrammaticalGenders GrammaticalGender => GrammaticalGenders.Neutral;

		[Required, MaxLength(200)]
		public string FullName {
			get => fullName;
			// The raw value is stored first and its DbNormalize form is kept beside it; a null
			// name leaves NormalizedFullName null instead of throwing.
			set => NormalizedFullName = (fullName = value)?.DbNormalize();
		}

		[MaxLength(200)]
		public string NormalizedFullName { get; private set; }

		[Required, MaxLength(11)]
		public string Cpf { get; set; }
		
		[MaxLength(20)]
		[Column("Identification")]
		public string Identification { get; set; }

		[MaxLength(3)]
		public string IdentificationTypeCode {
			// A null type yields a null code and the reverse, so only this code column is saved
			// while IdentificationType stays NotMapped.
			get { return IdentificationType == null ? null : EnumEncoding.GetCode(IdentificationType.Value); }
			set { IdentificationType = value == null ? null : EnumEncoding.GetValue<BrazilIdentificationTypes>(value); }
		}

		[NotMapped]
		public BrazilIdentificationTypes? IdentificationType { get; set; }
		
		[MaxLength(10)]
		public string IdentificationExpediter { get; set; }

		[MaxLength(10)]
		public string IdentificationFederativeUnit { get; set; }

		[MaxLength(11)]
		public string Nis { get; set; }

		[MaxLength(12)]
		public string Cei { get; set; }

		[MaxLength(14)]
		public string Caepf { get; set; }

		[MaxLength(100)]
		public string Annotation { get; set; }
	}
}
