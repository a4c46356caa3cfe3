/*
 * Persists one face-check session tied to a BioSession: the provider's session id, the requested
 * action and context, start and completion times, and outcome fields such as match level,
 * occlusion and identity rank. The enum and DateTimeOffset values are unmapped, and string-code or
 * UTC DateTime companions carry them, with setters that rebuild the unmapped value. Optional links
 * point to a prepared verification image blob and a Transaction.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class FortFaceSession
    {
        /// <summary>
        /// The database does not generate this key, so code must assign Id before the row is
        /// inserted.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        public Guid BioSessionId { get; set; }

        public BioSession BioSession { get; set; }

        [Required]
        [MaxLength(50)]
        public string ProviderSessionId { get; set; }

        [NotMapped]
        public FortFaceActions Action { get; set; }

        /// <summary>
        /// Only this column of at most three characters holds the action: reading encodes Action
        /// through EnumEncoding, and writing decodes the code back into Action.
        /// </summary>
        [Required]
        [MaxLength(3)]
        public string ActionCode
        {
            get
            {
                return EnumEncoding.GetCode(Action);
            }
            set
            {
                Action = EnumEncoding.GetValue<FortFaceActions>(value);
            }
        }

        [NotMapped]
        public FortFaceContexts Context { get; set; }

        [Required]
        [MaxLength(3)]
        public string ContextCode
        {
            get
            {
                return EnumEncoding.GetCode(Context);
            }
            set
            {
                Context = EnumEncoding.GetValue<FortFaceContexts>(value);
            }
        }

        [MaxLength(1024)]
        public string ProtectedSessionToken { get; set; }

        [NotMapped]
        public DateTimeOffset DateStarted { get; set; }
        [Required]
        public DateTime DateStartedUtc
        {
            get => DateStarted.UtcDateTime;
            // The stored DateTime is taken as UTC and rebuilt as an offset-zero DateTimeOffset.
            set => DateStarted = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped]
        public DateTimeOffset? DateCompleted { get; set; }
        public DateTime DateCompletedUtc
        {
            get => DateCompleted?.UtcDateTime ?? default;
            // default(DateTime) means not completed: a null DateCompleted reads back as default,
            // and writing default sets DateCompleted to null.
            set => DateCompleted = value != default ? new DateTimeOffset(value, TimeSpan.Zero) : null;
        }

        public bool Forbidden { get; set; }

        public bool? FaceOcclusionDetected { get; set; }

        public int? IdentityRank { get; set; }

        public bool Success { get; set; }

        public int JsonStorageBlobVersion { get; set; }

        public int? FaceSelfMatchLevel { get; set; }

        public bool? FaceSelfMatchSuccess { get; set; }

        public Guid? PreparedFaceIdentityVerificationImageId { get; set; }
        public BioSessionDataBlob PreparedFaceIdentityVerificationImage { get; set; }

        public Guid? TransactionId { get; set; }
        public Transaction Transaction { get; set; }
    }
}
