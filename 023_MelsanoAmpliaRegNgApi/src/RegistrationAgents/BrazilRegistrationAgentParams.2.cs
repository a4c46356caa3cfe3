/*
 * Validation rules for a registration agent's Brazil-specific identity, training, education, voter
 * title and work card data. Each text field has a maximum length and most are required; the voter
 * title fields are optional, and their number, zone and section accept digits only.
 */
using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;
using Melsano.AmpliaRegNg.Api.Addresses;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class BrazilRegistrationAgentParams
    {
        [DataAnnotations.Required]
        public AddressRequest Address { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(20)]
        public string Identification { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(10)]
        public string IdentificationExpediter { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(10)]
        public string IdentificationFederativeUnit { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(200)]
        public string MotherName { get; set; }

        /// <summary>
        /// Nome social, opcional.
        /// </summary>
        [DataAnnotations.MaxLength(100)]
        public string SocialName { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(200)]
        public string GraphoscopyEntityName { get; set; }

        /// <summary>
        /// DateTime is a value type and there is no Required here, so an omitted date stays at
        /// default(DateTime); only DateOnly checks it.
        /// </summary>
        [DateOnly]
        public DateTime GraphoscopyConclusionDate { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(200)]
        public string TrainingEntityName { get; set; }

        [DateOnly]
        public DateTime TrainingConclusionDate { get; set; }

        /// <summary>
        /// These enum fields are non-nullable, so an omitted value becomes the enum's default
        /// member; no attribute here catches it.
        /// </summary>
        public TrainingType TrainingType { get; set; }

        public EducationLevels EducationLevel { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(200)]
        public string EducationalInstitution { get; set; }

        /// <summary>
        /// The range is inclusive: 1970 and 2038 pass, 1969 and 2039 fail, and an omitted year
        /// stays 0 and fails.
        /// </summary>
        [DataAnnotations.Range(1970, 2038)]
        public int EducationConclusionYear { get; set; }

        public VoterTitleTypes VoterTitleType { get; set; }

        /// <summary>
        /// RegularExpression and MaxLength both let null and the empty string through; otherwise
        /// only digits pass, so "12345" passes and "12-34" fails.
        /// </summary>
        [DataAnnotations.MaxLength(20)]
        [DataAnnotations.RegularExpression(@"^\d*$")]
        public string VoterTitleNumber { get; set; }

        [DataAnnotations.MaxLength(100)]
        public string VoterTitleCity { get; set; }
        
        [DataAnnotations.MaxLength(2)]
        public string VoterTitleState { get; set; }

        /// <summary>
        /// At most three digits: "123" passes, "1234" fails on length.
        /// </summary>
        [DataAnnotations.MaxLength(3)]
        [DataAnnotations.RegularExpression(@"^\d*$")]
        public string VoterTitleZone { get; set; }

        [DataAnnotations.MaxLength(4)]
        [DataAnnotations.RegularExpression(@"^\d*$")]
        public string VoterTitleSection { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(20)]
        public string WorkCardNumber { get; set; }

        [DataAnnotations.Required]
        [DataAnnotations.MaxLength(20)]
        public string WorkCardSeries { get; set; }
    }
}
