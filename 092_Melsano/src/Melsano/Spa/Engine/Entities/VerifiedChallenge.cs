/*
 * Stores a verified nonce digest of at most 32 characters, with its verification time persisted as
 * a UTC column behind the unmapped DateVerified.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Spa.Engine.Entities
{
    public class VerifiedChallenge
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(32)]
        public string NonceDigest { get; set; }

        [NotMapped]
        public DateTimeOffset DateVerified { get; set; }

        public DateTime DateVerifiedUtc
        {
            // Only the UTC instant is stored, so DateVerified reads back with a zero offset.
            get => DateVerified.UtcDateTime;
            set => DateVerified = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
