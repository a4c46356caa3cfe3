/*
 * Abstract base for holders that supplies contact, address, organization and email-verification
 * data, while each subclass provides the identifier, display name and grammatical gender. Several
 * setters also write a normalized copy of the raw value. DateTimeOffset values are saved through
 * UTC DateTime properties, and formatted phone and zip code are computed views that are not saved.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities
{
	public abstract class Holder : IPerson, IContact, IAddress, IHasId
	{
		public Guid Id { get; set; }
		public abstract string Identifier { get;}
		public abstract string Name { get; }
		public DateTime BirthDate { get; set; }
		
		/// <summary>
		/// BirthDate is not nullable, so an unset value is DateTime's default; this view reports
		/// that case as null.
		/// </summary>
		public DateTime? BirthDateOrNull => BirthDate == default ? null : BirthDate;

		public abstract GrammaticalGenders GrammaticalGender { get; }

		private string emailAddress;

		[MaxLength(200)]
		public string EmailAddress {
			get => emailAddress;
			// Emails use DbNormalizeEmail rather than DbNormalize. A null address leaves the
			// normalized column null.
			set => NormalizedEmailAddress = (emailAddress = value)?.DbNormalizeEmail();
		}

		[MaxLength(200)]
		public string NormalizedEmailAddress { get; private set; }

		[MaxLength(25)]
		public string Phone { get; set; }

		[NotMapped]
		public string FormattedPhone => string.IsNullOrEmpty(Phone) ? Phone : Util.FormatPhoneNumber(Phone);
		
		private string dpo;
		
		[MaxLength(200)]
		public string AlternativeEmailAddress {
			get => dpo;
			set => NormalizedAlternativeEmailAddress = (dpo = value).DbNormalizeEmail();
		}
		
		[MaxLength(200)]
		public string NormalizedAlternativeEmailAddress { get; private set; }

		[MaxLength(25)]
		public string AlternativePhone { get; set; }
		
		public Order Order { get; set; }

		public List<HolderFile> Files { get; set; }
		
		[NotMapped]
		public DateTimeOffset UpdateDate { get; set; }
		
		/// <summary>
		/// The saved form of UpdateDate. Reading converts to UTC, so 10:00 at offset -03:00 is
		/// stored as 13:00. A loaded value is taken as UTC with a zero offset, so the original
		/// offset is not restored.
		/// </summary>
		public DateTime UpdateDateUtc {
			get => UpdateDate.UtcDateTime;
			set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
		}

		[MaxLength(100)]
		public string Country { get; set; }

		[MaxLength(16)]
		public string ZipCode { get; set; }

		[NotMapped]
		public string FormattedZipCode => string.IsNullOrEmpty(ZipCode) ? ZipCode : Util.FormatCep(ZipCode);

		[MaxLength(200)]
		public string Street { get; set; }

		[MaxLength(50)]
		public string AddressNumber { get; set; }

		[MaxLength(200)]
		public string District { get; set; }

		[MaxLength(200)]
		public string AddressComplement { get; set; }

		[MaxLength(100)]
		public string City { get; set; }

		[MaxLength(30)]
		public string StateCode { get; set; }
		
		private string organizationIdentifier;
		
		[MaxLength(20)]
		public string OrganizationIdentifier {
			get => organizationIdentifier;
			// Keeps NormalizedOrganizationIdentifier in step with the raw value, and null stays
			// null. OrganizationName below works the same way.
			set => NormalizedOrganizationIdentifier = (organizationIdentifier = value)?.DbNormalize();
		}
		
		[MaxLength(20)]
		public string NormalizedOrganizationIdentifier { get; private set; }
		
		private string organizationName;
		
		[MaxLength(200)]
		public string OrganizationName {
			get => organizationName;
			set => NormalizedOrganizationName = (organizationName = value)?.DbNormalize();
		} 
		
		[MaxLength(200)]
		public string NormalizedOrganizationName { get; private set; }

		public bool IsPristine { get; set; }

		public bool EmailAddressVerified { get; set; }

		[NotMapped]
		public DateTimeOffset? EmailAddressVerificationDate { get; set; }

		public DateTime? EmailAddressVerificationDateUtc
		{
			get => EmailAddressVerificationDate?.UtcDateTime;
			// Same UTC round trip as UpdateDateUtc, with null kept as null in both directions.
			set => EmailAddressVerificationDate = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
		}
	}
}
