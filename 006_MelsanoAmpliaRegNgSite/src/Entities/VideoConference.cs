/*
 * Entity recording one video conference for an order and a user. It holds the creation time, the
 * user's acceptance, the end time, the current action step, the agreement acceptance, and storage
 * ids for the agreement preview, the recording (plain or encrypted) and the subtitles. Each
 * DateTimeOffset is unmapped and mirrored by a mapped UTC DateTime property that converts on get
 * and set. The action step enum is stored as a code of at most 5 characters. Two helper methods
 * decide whether a recording exists and which storage id to use for it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities
{
    public class VideoConference
    {
        /// <summary>
        /// The database does not generate this key, so the caller must assign Id before inserting.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Non-nullable, unlike the other dates here, so it is always written. The setter reads the
        /// stored value as UTC with zero offset, so any original offset is lost on reload.
        /// </summary>
        public DateTime CreationDateUtc
        {
            get { return this.CreationDate.UtcDateTime; }
            set { this.CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
        }

        public Guid OrderId { get; set; }
        public Order Order { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; }

        [NotMapped]
        public bool UserHasAccepted
        {
            // Derived only from UserAcceptanceDate and not stored, so clearing that date to null
            // makes this false.
            get { return this.UserAcceptanceDate.HasValue; }
        }

        [NotMapped]
        public DateTimeOffset? UserAcceptanceDate { get; set; }

        public DateTime? UserAcceptanceDateUtc
        {
            get { return this.UserAcceptanceDate?.UtcDateTime; }
            set { this.UserAcceptanceDate = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero); }
        }

        [NotMapped]
        public DateTimeOffset? EndDate { get; set; }

        public DateTime? EndDateUtc
        {
            get { return this.EndDate?.UtcDateTime; }
            set { this.EndDate = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero); }
        }

        [NotMapped]
        public VideoConferenceActionSteps? ActionStep { get; set; }

        /// <summary>
        /// The getter returns the step's code from GetCode, or null when no step is set. The setter
        /// turns null or empty into no step and otherwise parses with GetValue.
        /// </summary>
        [MaxLength(5)]
        public string ActionStepCode
        {
            get
            {
                if (!this.ActionStep.HasValue)
                {
                    return null;
                }
                return this.ActionStep.Value.GetCode();
            }
            set
            {
                this.ActionStep = string.IsNullOrEmpty(value) ? null : value.GetValue<VideoConferenceActionSteps>();
            }
        }

        [NotMapped]
        public DateTimeOffset? AgreementAcceptanceDate { get; set; }

        public DateTime? AgreementAcceptanceDateUtc
        {
            get { return this.AgreementAcceptanceDate?.UtcDateTime; }
            set { this.AgreementAcceptanceDate = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero); }
        }

        public Guid? AgreementPreviewStorageId { get; set; }

        public Guid? RecordingStorageId { get; set; }

        public Guid? EncryptedRecordingStorageId { get; set; }

        /// <summary>
        /// True when either the plain or the encrypted recording id is set.
        /// </summary>
        public bool HasRecording()
        {
            return this.RecordingStorageId.HasValue || this.EncryptedRecordingStorageId.HasValue;
        }

        public Guid? GetRecordingId()
        {
            // Prefers the encrypted recording. With both ids set, the encrypted one is returned;
            // with only the plain id, that one. When neither is set it returns null, which matches
            // HasRecording returning false.
            return this.EncryptedRecordingStorageId ?? this.RecordingStorageId;
        }

        [NotMapped]
        public DateTimeOffset? RecordingStartDate { get; set; }

        public DateTime? RecordingStartDateUtc
        {
            get { return this.RecordingStartDate?.UtcDateTime; }
            set { this.RecordingStartDate = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero); }
        }

        [NotMapped]
        public DateTimeOffset? RecordingEndDate { get; set; }

        public DateTime? RecordingEndDateUtc
        {
            get { return this.RecordingEndDate?.UtcDateTime; }
            set { this.RecordingEndDate = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero); }
        }

        public Guid? SubtitlesStorageId { get; set; }

        public int Index { get; set; }
    }
}
