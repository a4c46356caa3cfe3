/*
 * Records that one user signed one version of the terms of use. It holds the required stored
 * signature, the date as a UTC column, whether the signature was electronic, and optional evidence
 * storage with its SHA-256 text of at most 44 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class SignedTermsOfUse
    {
        public Guid Id { set; get; }

        [Required]
        public string StorageId { set; get; }

        public Guid UserId { set; get; }
        public User User { get; set; }
        public int TermsOfUseVersionId { set; get; }
        public TermsOfUseVersion TermsOfUseVersion { get; set; }

        [NotMapped]
        public DateTimeOffset CreationDate { set; get; }
        public DateTime CreationDateUtc
        {
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
            get => CreationDate.UtcDateTime;
        }

        public bool IsElectronic { set; get; }

        public string EvidencesStorageId { set; get; }


        [MaxLength(44)]
        public string EvidencesSha256 { set; get; }
    }
}
