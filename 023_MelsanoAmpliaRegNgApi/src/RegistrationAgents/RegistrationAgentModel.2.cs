/*
 * Full view of a registration agent. It adds to RegistrationAgentInfo the certification authority,
 * the address, the Brazil-specific fields also found in BrazilRegistrationAgentParams, the issue
 * options, and enrollment and certificate state.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;
using Addresses = Melsano.AmpliaRegNg.Api.Addresses;
using Authorities = Melsano.AmpliaRegNg.Api.Authorities;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentModel : RegistrationAgentInfo
    {
        public Authorities.AuthoritySummary CertificationAuthority { get; set; }

        public Addresses.AddressModel Address { get; set; }

        public string Identification { get; set; }

        public string IdentificationExpediter { get; set; }
        
        public string IdentificationFederativeUnit { get; set; }

        public string MotherName { get; set; }

        /// <summary>
        /// Nome social, opcional.
        /// </summary>
        public string SocialName { get; set; }

        public string GraphoscopyEntityName { get; set; }

        /// <summary>
        /// Unlike the request, the dates, training type, education level and voter title type are
        /// nullable here, so a stored agent can lack them.
        /// </summary>
        public DateTime? GraphoscopyConclusionDate { get; set; }

        public string TrainingEntityName { get; set; }

        public DateTime? TrainingConclusionDate { get; set; }

        public TrainingType? TrainingType { get; set; }

        public EducationLevels? EducationLevel { get; set; }

        public string EducationalInstitution { get; set; }

        /// <summary>
        /// This is still a plain int, so a missing year reads as 0 rather than null.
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

        /// <summary>
        /// IsEnrolled and EnrollmentApproved are separate flags, so an agent can be enrolled
        /// without its enrollment being approved.
        /// </summary>
        public bool IsEnrolled { get; set; }

        public bool EnrollmentApproved { get; set; }

        /// <summary>
        /// Certificate details carry their own IsApproved flag, which is separate from the
        /// enrollment flags above.
        /// </summary>
        public RegistrationAgentCertificateModel Certificate { get; set; }
    }
}
