/*
 * Records a signature on a document, optionally linked to a certificate and a signing session. It
 * holds a status, a signing date, and the signed file's length and digest. The status is stored as
 * a one-character EnumEncoding code, and the date as a nullable UTC DateTime that loads back at
 * offset zero.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class Signature
    {
        [Key]
        public Guid Id { get; set; }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }

        public Guid? CertificateId { get; set; }
        public Certificate Certificate { get; set; }

        public Guid? SessionId { get; set; }
        public SignatureSession Session { get; set; }

        [NotMapped]
        public DateTimeOffset? Date { get; set; }

        public DateTime? DateUtc
        {
            get => Date?.UtcDateTime;
            // A null column gives a null Date, and a value is read as UTC.
            set => Date = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped]
        public DocumentStatus Status { get; set; }

        [Required]
        [MaxLength(1)]
        public string StatusCode
        {
            get
            {
                // Only this column holds the status; Status itself is unmapped and rebuilt when
                // the code is set.
                return EnumEncoding.GetCode(Status);
            }
            set
            {
                Status = EnumEncoding.GetValue<DocumentStatus>(value);
            }
        }

        [NotMapped]
        public bool Completed => Status == DocumentStatus.Completed;

        public long FileLength { get; set; }

        [MaxLength(64)]
        public string FileDigest { get; set; }

        /// <summary>
        /// Guard for steps that are valid in only one status. When the status differs, it throws
        /// InvalidOperationException naming the Id, the current status and the required status;
        /// otherwise it does nothing.
        /// </summary>
        public void EnsureStatus(DocumentStatus requiredStatus)
        {
            if (Status != requiredStatus)
                throw new InvalidOperationException($"The status of document {Id} is {Status} (required: {requiredStatus})");
        }
    }
}
