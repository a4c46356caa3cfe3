/*
 * Brazil-specific registration agent input: address, identity document, mother and social names,
 * graphoscopy, training, education, voter title and work card. Each field is bounded by
 * DataAnnotations length, pattern or range checks.
 */
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class BrazilRegistrationAgentParams
	{
		[Required]
		public AddressRequest Address { get; set; }

		[Required]
		[MaxLength(20)]
		public string Identification { get; set; }

		[Required]
		[MaxLength(10)]
		public string IdentificationExpediter { get; set; }

		[Required]
		[MaxLength(10)]
		public string IdentificationFederativeUnit { get; set; }

		[Required]
		[MaxLength(200)]
		public string MotherName { get; set; }

		[MaxLength(100)]
		public string SocialName { get; set; }

		[Required]
		[MaxLength(200)]
		public string GraphoscopyEntityName { get; set; }

		[DateOnly]
		public DateTime GraphoscopyConclusionDate { get; set; }

		[Required]
		[MaxLength(200)]
		public string TrainingEntityName { get; set; }

		[DateOnly]
		public DateTime TrainingConclusionDate { get; set; }

		public TrainingType TrainingType { get; set; }

		public EducationLevels EducationLevel { get; set; }

		[Required]
		[MaxLength(200)]
		public string EducationalInstitution { get; set; }

		/// <summary>
		/// This is a non-nullable int with a Range of 1970 to 2038, so an omitted year, which
		/// defaults to 0, fails validation.
		/// </summary>
		[Range(1970, 2038)]
		public int EducationConclusionYear { get; set; }

		public VoterTitleTypes VoterTitleType { get; set; }

		/// <summary>
		/// Digits only, at most 20 characters; null or empty passes, so none of the voter title
		/// fields is mandatory.
		/// </summary>
		[MaxLength(20)]
		[RegularExpression("^\\d*$")]
		public string VoterTitleNumber { get; set; }

		[MaxLength(100)]
		public string VoterTitleCity { get; set; }

		/// <summary>
		/// At most two characters, with no pattern check.
		/// </summary>
		[MaxLength(2)]
		public string VoterTitleState { get; set; }

		/// <summary>
		/// The zone allows up to 3 digits and the section up to 4, so "0123" fits the section but
		/// not the zone.
		/// </summary>
		[MaxLength(3)]
		[RegularExpression("^\\d*$")]
		public string VoterTitleZone { get; set; }

		[MaxLength(4)]
		[RegularExpression("^\\d*$")]
		public string VoterTitleSection { get; set; }

		[Required]
		[MaxLength(20)]
		public string WorkCardNumber { get; set; }

		[Required]
		[MaxLength(20)]
		public string WorkCardSeries { get; set; }
	}
}
