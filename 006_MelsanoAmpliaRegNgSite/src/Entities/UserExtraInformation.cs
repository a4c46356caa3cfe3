/*
 * Entity holding a user's extra personal, identification, voter, education, training and address
 * data, with the address part implementing IAddress. Several values come in pairs. An unmapped
 * typed property is the one code works with, and a mapped string or UTC DateTime property stores
 * it. The pair converts in both directions, so setting either side updates the other.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class UserExtraInformation : IAddress
    {
        public Guid Id { get; set; }

        [MaxLength(200)]
        public string SocialName { get; set; }

        [MaxLength(200)]
        public string MotherName { get; set; }

        [MaxLength(20)]
        public string Identification { get; set; }

        /// <summary>
        /// Not stored and has no setter, so every instance reports Cpf whatever Identification
        /// holds.
        /// </summary>
        [NotMapped]
        public BrazilIdentificationTypes IdentificationType
        {
            get { return BrazilIdentificationTypes.Cpf; }
        }

        [MaxLength(10)]
        public string IdentificationExpediter { get; set; }

        /// <summary>
        /// Required together with VoterFederativeUnit, so validation rejects a record that lacks
        /// either one, even when no other voter data is filled in.
        /// </summary>
        [Required]
        [MaxLength(10)]
        public string IdentificationFederativeUnit { get; set; }

        [MaxLength(10)]
        public string WorkerPermit { get; set; }

        [MaxLength(10)]
        public string WorkerPermitSerie { get; set; }

        [MaxLength(15)]
        public string VoterTitle { get; set; }

        public int VoterZone { get; set; }

        public int VoterSection { get; set; }

        [Required]
        [MaxLength(10)]
        public string VoterFederativeUnit { get; set; }

        public string VoterCity { get; set; }

        [NotMapped]
        public EducationLevels? Education { get; set; }

        /// <summary>
        /// Stored form of Education. The getter returns the enum's code from GetCode, or null when
        /// Education is unset. The setter maps null or empty back to no value and otherwise parses
        /// the code with GetValue, so loading a row restores the enum.
        /// </summary>
        [MaxLength(2)]
        public string EducationCode
        {
            get
            {
                if (!this.Education.HasValue)
                {
                    return null;
                }
                return this.Education.Value.GetCode();
            }
            set
            {
                this.Education = string.IsNullOrEmpty(value) ? null : value.GetValue<EducationLevels>();
            }
        }

        public string SchoolName { get; set; }

        /// <summary>
        /// The range excludes 0, the int default, so a year of 1900 or later must be set before
        /// validation passes.
        /// </summary>
        [Range(1900, int.MaxValue)]
        public int GraduationYear { get; set; }

        public string GraphoscopyEntity { get; set; }

        public DateTime? GraphoscopyDate { get; set; }

        public string TrainingEntity { get; set; }

        [NotMapped]
        public DateTimeOffset? TrainingDate { get; set; }

        /// <summary>
        /// Stored in UTC. The getter converts TrainingDate, so 10:00 at -03:00 becomes 13:00. The
        /// setter reads the stored value as UTC with zero offset, so the original offset is not
        /// kept.
        /// </summary>
        public DateTime? TrainingDateUtc
        {
            get
            {
                return this.TrainingDate?.UtcDateTime;
            }
            set
            {
                this.TrainingDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
            }
        }

        public User User { get; set; }

        [Required]
        [MaxLength(50)]
        public string Country { get; set; }

        [Required]
        [MaxLength(16)]
        public string ZipCode { get; set; }

        [Required]
        [MaxLength(200)]
        public string Street { get; set; }

        [Required]
        [MaxLength(50)]
        public string AddressNumber { get; set; }

        [Required]
        [MaxLength(200)]
        public string District { get; set; }

        [MaxLength(200)]
        public string AddressComplement { get; set; }

        [Required]
        [MaxLength(100)]
        public string City { get; set; }

        [MaxLength(30)]
        public string StateCode { get; set; }
    }
}
