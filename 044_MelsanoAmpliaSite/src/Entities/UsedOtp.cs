using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Amplia.Site.Entities
{
    /// <summary>
    /// Record of a one-time code already consumed by an OTP client, kept until KeepUntil.
    /// </summary>
    public class UsedOtp
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The OTP client that used the value
        /// </summary>
        public Guid OtpClientId { get; set; }

        /// <summary>
        /// The OTP client that used the value
        /// </summary>
        public OtpClient OtpClient { get; set; }

        /// <summary>
        /// The used OTP value
        /// </summary>
        [Required]
        [MaxLength(8)]
        public string Value { get; set; }

        /// <summary>
        /// Point in time until which this record must be kept
        /// </summary>
        [NotMapped]
        public DateTimeOffset KeepUntil { get; set; }

        /// <summary>
        /// <inheritdoc cref="KeepUntil" path="/summary"/>, represented as time at UTC.
        /// </summary>
        public DateTime KeepUntilUtc { get => KeepUntil.UtcDateTime; set => KeepUntil = new DateTimeOffset(value, TimeSpan.Zero); }
    }
}
