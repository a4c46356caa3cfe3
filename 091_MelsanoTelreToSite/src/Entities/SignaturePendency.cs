/*
 * Records a pending signature completion: a state string, the signature value and a date. Enqueue
 * passes the row's Id to CompleteSignatureJob.
 */
using Melsano.TelreTo.Site.Jobs;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class SignaturePendency
    {
        [Key]
        public int Id { get; set; }

        public Guid SignatureId { get; set; }
        public Signature Signature { get; set; }

        [Required]
        [MaxLength(4096)]
        public string State { get; set; }

        [Required]
        [MaxLength(512)]
        public byte[] SignatureValue { get; set; }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        public DateTime DateUtc { get => Date.UtcDateTime; set => Date = new DateTimeOffset(value, TimeSpan.Zero); }

        /// <summary>
        /// Only Id is passed to the job, so Id must already hold the row's key when this is called.
        /// </summary>
        public void Enqueue()
        {
            CompleteSignatureJob.Enqueue(Id);
        }
    }
}
