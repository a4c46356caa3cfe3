/*
 * Full registration agent view. It extends the summary with the certification authority, address
 * and the Brazil-specific fields accepted by BrazilRegistrationAgentParams, plus issue mode flags,
 * enrollment state and certificate details.
 */
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Authorities;
using System;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentModel : RegistrationAgentInfo
	{
		public AuthoritySummary CertificationAuthority { get; set; }
		public AddressModel Address { get; set; }
		public string Identification { get; set; }
		public string IdentificationExpediter { get; set; }
		public string IdentificationFederativeUnit { get; set; }
		public string MotherName { get; set; }
		public string SocialName { get; set; }
		public string GraphoscopyEntityName { get; set; }
		/// <summary>
		/// Dates and enums are nullable here although the params type makes them non-nullable, so
		/// readers must handle null values.
		/// </summary>
		public DateTime? GraphoscopyConclusionDate { get; set; }
		public string TrainingEntityName { get; set; }
		public DateTime? TrainingConclusionDate { get; set; }
		public TrainingType? TrainingType { get; set; }
		public EducationLevels? EducationLevel { get; set; }
		public string EducationalInstitution { get; set; }
		/// <summary>
		/// Unlike the nullable fields around it, the year is a plain int, so an unset value reads
		/// as 0, outside the 1970 to 2038 range the params enforce.
		/// </summary>
		public int EducationConclusionYear { get; set; }
		public VoterTitleTypes? VoterTitleType { get; set; }
		public string VoterTitleNumber { get; set; }
		public string VoterTitleCity { get; set; }
		public string VoterTitleState { get; set; }
		public string VoterTitleZone { get; set; }
		public string VoterTitleSection { get; set; }
		public string WorkCardNumber { get; set; }
		public string WorkCardSeries { get; set; }
		public bool AllowPresentialIssue { get; set; }
		public bool AllowVideoConferenceIssue { get; set; }
		public bool ConfirmationAlwaysRequired { get; set; }
		public bool IsEnrolled { get; set; }
		public bool EnrollmentApproved { get; set; }
		public RegistrationAgentCertificateModel Certificate { get; set; }
	}
}
